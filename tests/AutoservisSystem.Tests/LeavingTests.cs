/*
 * Checks that each page holding a SignalR connection closes it when the page is disposed. Stored
 * records give the edit and detail pages ids to load. Every such page is rendered, and the test
 * waits until each page's private hubConnection field reports Connected. It then disposes all
 * components of the bUnit context and waits until none does. The Connected helper reads that field
 * by reflection, so it relies on every listed page having a field with exactly that name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AutoservisSystem.Client.Pages.CalendarPages;
using AutoservisSystem.Client.Pages.CarPages;
using AutoservisSystem.Client.Pages.CustomersPages;
using AutoservisSystem.Client.Pages.OrderPages;
using Bunit;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace AutoservisSystem.Tests
{
    public class LeavingTests : PageTest
    {
        public LeavingTests(ServerFixture server) : base(server) { }

        // A page's hub connection is built in its start-up, so it may not exist yet.
        private static bool Connected(object page)
            => (page.GetType().GetField("hubConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page) as HubConnection)?.State
                == HubConnectionState.Connected;

        [Fact]
        public async Task LeavingAPageClosesItsHubConnection()
        {
            // The owner, car and order give the edit and detail pages real ids and an Order to
            // load.
            var (owner, car) = await StoreOwnerWithCar("Opúšťajúci", "LV100AA");
            var order = await StoreOrder(owner, car, "Olej");
            // The calendar is kept as a rendered component so that its nested CalenderEventSection
            // can be found and checked too.
            var calendar = Render<CalendarPage>();
            // Component instances are stored, not rendered fragments, because Connected reflects
            // on the component's own type.
            var pages = new object[]
            {
                Render<CustomerAdd>().Instance, Render<CustomerInfoes>().Instance,
                Render<CustomerEdit>(p => p.Add(c => c.id, owner.CustomerId.ToString())).Instance,
                Render<CarAdd>().Instance, Render<CarInfoes>().Instance, Render<CarEdit>(p => p.Add(c => c.id, car.CarId.ToString())).Instance,
                Render<OrderAdd>().Instance, Render<OrderInfoes>().Instance, Render<OrderEdit>(p => p.Add(c => c.id, order.OrderId.ToString())).Instance,
                Render<OrderMoreInfoes>(p => p.Add(c => c.Order, order)).Instance, Render<OrderPatsInfo>(p => p.Add(c => c.OrderId, order.OrderId)).Instance,
                calendar.Instance, calendar.FindComponent<CalenderEventSection>().Instance
            };
            // Polls for up to 10 s, since each connection starts asynchronously during the page's
            // start-up.
            Assert.True(SpinWait.SpinUntil(() => pages.All(Connected), TimeSpan.FromSeconds(10)));

            // Disposes every component rendered in this context, which should stop each page's
            // connection.
            await DisposeComponentsAsync();

            // On failure, the message names the page types still connected.
            Assert.True(SpinWait.SpinUntil(() => !pages.Any(Connected), TimeSpan.FromSeconds(10)),
                string.Join(", ", pages.Where(Connected).Select(p => p.GetType().Name)));
        }
    }
}
