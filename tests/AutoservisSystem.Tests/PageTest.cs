using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.DashBoardPages;
using AutoservisSystem.Client.Pages.OrderPages;
using AutoservisSystem.Shared.Models;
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

        protected async Task<(Customer Owner, Car Car)> StoreOwnerWithCar(string surname, string plate, bool van = false)
        {
            var owner = await Post("api/Customers", new Customer { Name = "Ján", Surname = surname, MobileNumber = "0905 222 333" });
            var car = await Post("api/Cars", new Car { CustomerId = owner.CustomerId, CarEvidenceNumber = plate, Brand = "Opel", ModelType = "Astra", Van = van });
            return (owner, car);
        }

        protected Task<Order> StoreOrder(Customer owner, Car car, params string[] tasks) => Post("api/Orders", new Order
        {
            CustomerId = owner.CustomerId, EmployeeId = 1, CarEvidenceNumber = car.CarEvidenceNumber, ReceivedDate = DateTime.Today,
            Kilometres = 80000, Tasks = tasks.Select(t => new WorkTask { Description = t }).ToList()
        });

        /// <summary>The order's edit page, once the order has loaded.</summary>
        protected IRenderedComponent<OrderEdit> RenderOrderEdit(Order order)
        {
            var page = Render<OrderEdit>(p => p.Add(c => c.id, order.OrderId.ToString()));
            page.WaitForAssertion(() => Assert.Equal(order.CustomerId.ToString(), page.Find("select").GetAttribute("value")));
            return page;
        }

        // Each task is marked on a freshly opened dashboard: the page's reload on the hub message
        // cannot render under bUnit, where hub callbacks come off the renderer's thread.
        protected async Task MarkTaskOnDashboard(string plate, int task)
        {
            var page = Render<DashBoard>();
            page.WaitForAssertion(() => Assert.Contains(plate, page.Markup));
            var row = page.FindAll("tbody tr").ToList().FindIndex(r => r.TextContent.Contains(plate));
            await ClickElement(page, "tbody tr:nth-child(" + (row + 1) + ") button");
            // The panel has loaded its own task list once it rendered for its load and its start.
            page.WaitForAssertion(() => Assert.True(page.FindComponent<OrderMoreInfoes>().RenderCount >= 3));
            await ClickElement(page, "div.panel:not(.collapse) button", task);
            await Task.Delay(300);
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
