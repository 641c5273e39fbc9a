/*
 * Checks the running server directly, without rendering pages. The first test asserts that the
 * client's host page is served both at the root and at a client route. The second asserts that one
 * SignalR message sent on the OrderHub path reaches the sending connection and a second connection
 * on the DashboardHub path.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace AutoservisSystem.Tests
{
    /// <summary>
    /// Joining the "server" collection shares the ServerFixture with the page tests, and xUnit runs
    /// that collection's tests one after another.
    /// </summary>
    [Collection("server")]
    public class FrameTests
    {
        private readonly ServerFixture server;

        public FrameTests(ServerFixture server) => this.server = server;

        [Theory]
        [InlineData("/")]
        [InlineData("/orderEdit/1")]
        public async Task TheClientIsServedAtTheRootAndAtDeepLinks(string path)
        {
            // The deep-link case expects the same host page markup at a client route, not only at
            // "/".
            var html = await server.Api.GetStringAsync(path);

            // The page must load the WebAssembly runtime script and define saveAsFile, the
            // function that receives the export.
            Assert.Contains("_framework/blazor.webassembly.js", html);
            Assert.Contains("window.saveAsFile", html);
        }

        [Fact]
        public async Task AMessageSentOnOneHubPathReachesTheSenderAndThePagesOfTheOthers()
        {
            var sender = new HubConnectionBuilder().WithUrl(new Uri(server.BaseAddress, "OrderHub")).Build();
            var listener = new HubConnectionBuilder().WithUrl(new Uri(server.BaseAddress, "DashboardHub")).Build();
            // TrySetResult is used so that a second delivery of the message does not throw.
            var senderGot = new TaskCompletionSource();
            var listenerGot = new TaskCompletionSource();
            // Handlers are registered before StartAsync, so no message arriving right after
            // connecting is missed.
            sender.On("ReceiveMessage", () => senderGot.TrySetResult());
            listener.On("ReceiveMessage", () => listenerGot.TrySetResult());
            await sender.StartAsync();
            await listener.StartAsync();

            await sender.SendAsync("SendMessage");

            // WaitAsync throws a TimeoutException after 10 s if either connection has not received
            // the message, which fails the test.
            await Task.WhenAll(senderGot.Task, listenerGot.Task).WaitAsync(TimeSpan.FromSeconds(10));
            await sender.DisposeAsync();
            await listener.DisposeAsync();
        }
    }
}
