using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AutoservisSystem.Tests
{
    /// <summary>
    /// Renders the pages with their HttpClient and NavigationManager pointed at the real server, so
    /// their API calls and hub connections are the program's own; the browser's confirm says yes.
    /// </summary>
    [Collection("server")]
    public abstract class PageTest : BunitContext
    {
        protected readonly ServerFixture Server;
        protected readonly NavigationManager Navigation;

        protected PageTest(ServerFixture server)
        {
            Server = server;
            Navigation = new ServerNavigationManager(server.BaseAddress.ToString());
            Services.AddSingleton(new HttpClient { BaseAddress = server.BaseAddress });
            Services.AddSingleton(Navigation);
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        }

        protected Task<T> Get<T>(string path) => Server.Api.GetFromJsonAsync<T>(path);

        protected async Task<T> Post<T>(string path, T item)
        {
            var response = await Server.Api.PostAsJsonAsync(path, item);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>();
        }

        // Each find and its event run together on the renderer, so a render that the page's own
        // loading starts cannot come between them.
        // A negative index counts from the last match.
        protected static Task Change<TPage>(IRenderedComponent<TPage> page, string selector, object value, int index = 0) where TPage : IComponent
            => page.InvokeAsync(() =>
            {
                var found = page.FindAll(selector);
                found[index < 0 ? found.Count + index : index].Change(value);
            });

        /// <summary>Clicks the button, input or checkbox whose text, value or id is given.</summary>
        protected static Task Click<TPage>(IRenderedComponent<TPage> page, string label, int index = 0) where TPage : IComponent
            => page.InvokeAsync(() => page.FindAll("button, input[type=button], input[type=checkbox]")
                .Where(e => e.TextContent.Trim() == label || e.GetAttribute("value") == label || e.Id == label)
                .ElementAt(index).ClickAsync(new MouseEventArgs()));

        protected static Task ClickElement<TPage>(IRenderedComponent<TPage> page, string selector, int index = 0) where TPage : IComponent
            => page.InvokeAsync(() => page.FindAll(selector)[index].ClickAsync(new MouseEventArgs()));

        /// <summary>Waits until the page has navigated to a route ending in that path.</summary>
        protected void WaitForNavigation(string path) =>
            Assert.True(SpinWait.SpinUntil(() => Navigation.Uri.EndsWith(path), TimeSpan.FromSeconds(10)), Navigation.Uri);

        private sealed class ServerNavigationManager : NavigationManager
        {
            public ServerNavigationManager(string baseUri) => Initialize(baseUri, baseUri);

            protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
        }
    }
}
