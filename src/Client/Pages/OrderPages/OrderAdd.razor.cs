/*
 * Backs the order-creation page. It loads the customer list over HTTP, lets the user build a list
 * of work tasks, and on save finds or creates the owning customer and car before posting the
 * order. On initialization a SignalR connection to "/OrderHub" is opened: any "ReceiveMessage"
 * broadcast reloads the customers, and each save attempt sends "SendMessage". The newCustomer and
 * newCar flags decide whether the embedded CustomerAdd and CarAdd components store new records or
 * the chosen customerId and carId are used. CreateOrder needs LoadData to have filled customers
 * first.
 */
using AutoservisSystem.Client.Pages.CarPages;
using AutoservisSystem.Client.Pages.CustomersPages;
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace AutoservisSystem.Client.Pages.OrderPages
{
    [Route("/orderAdd")]
    public partial class OrderAdd : IDisposable
    {
        private Order order = new Order();
        private Customer orderOwner = new Customer();
        private List<WorkTask> tasks = new List<WorkTask>();

        private string taskDescription;
        private CustomerAdd addingCustomer;
        private CarAdd addingCar;

        private bool newCustomer;
        private bool newCar;
        /// <summary>
        /// Set by CreateOrder when none of the existing customer's cars matches carId. While it is
        /// true the order is not saved.
        /// </summary>
        private bool notCarSelected;

        private int customerId;
        private int carId;

        private HubConnection hubConnection;

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        private Customer[] customers;

        protected override async Task OnInitializedAsync()
        {
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
                .Build();

            // CallLoadData starts the reload without awaiting it. This StateHasChanged therefore
            // repaints with the current list, and LoadData repaints again once the response
            // arrives.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            await LoadData();
        }

        private void CallLoadData()
        {
            Task.Run(async () =>
            {
                await LoadData();
            });
        }

        protected async Task LoadData()
        {
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            StateHasChanged();
        }

        /// <summary>
        /// Checked before every send, so a save still navigates when the hub is down.
        /// </summary>
        public bool IsConnected => hubConnection.State == HubConnectionState.Connected;

        private Task SendMessage()
        {
            return hubConnection.SendAsync("SendMessage");
        }

        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }

        /// <summary>
        /// Builds the display text "Surname Name, MobileNumber", e.g. surname "A", name "B" and
        /// number "1" give "A B, 1".
        /// </summary>
        private string MergeCustomerInfo(Customer customer)
        {
            try
            {
                return customer.Surname + " " + customer.Name + ", " + customer.MobileNumber;
            }
            catch
            {
                return customer.Surname + ", " + customer.MobileNumber;
            }
        }

        private Customer SelectCustomer(int customerId)
        {
            // FirstOrDefault yields null when no customer has this id. CreateOrder then skips the
            // car lookup and does not save.
            orderOwner = customers.Where(c => c.CustomerId == customerId).FirstOrDefault();

            return orderOwner;
        }

        public async Task CreateOrder()
        {
            Car customerCar = null;

            // A mileage of 0 counts as not entered, and an order needs a task in the list or in
            // the task input. Either blocks the save before any customer or car is stored.
            bool orderValid = order.Kilometres != 0 && (tasks.Count != 0 || taskDescription != null && taskDescription != string.Empty);

            // Three paths: an existing customer with a new car, an existing customer with one of
            // their stored cars, or a new customer, which is stored only when the order is valid.
            if (!newCustomer)
            {
                SelectCustomer(customerId);

                if (newCar)
                {
                    // The car just created by CarAdd is fetched back through "api/Cars/last" to
                    // get its stored id and evidence number. A car that CarAdd refused is not.
                    if (orderValid && await addingCar.CreateCar(orderOwner))
                        customerCar = await Http.GetFromJsonAsync<Car>("api/Cars/last");
                    notCarSelected = false;
                }
                else if (orderOwner != null)
                {
                    // Assume no car is chosen until one of the owner's cars matches carId.
                    notCarSelected = true;

                    foreach (var item in orderOwner.Cars)
                    {
                        if (item.CarId == carId)
                        {
                            notCarSelected = false;
                            customerCar = item;
                            break;
                        }
                    }
                }
            }
            else if (orderValid && await addingCustomer.CreateCustomer())
            {
                orderOwner = await Http.GetFromJsonAsync<Customer>("api/Customers/last");

                if (await addingCar.CreateCar(orderOwner))
                    customerCar = await Http.GetFromJsonAsync<Car>("api/Cars/last");
                else
                {
                    // The customer is stored now, so the next save picks it from the reloaded list
                    // instead of storing a copy; the car form stays as it was.
                    newCustomer = false;
                    customerId = orderOwner.CustomerId;
                    await LoadData();
                }
                notCarSelected = false;
            }

            // All four conditions must hold. Otherwise nothing is posted and the page navigates
            // back to "orderAdd".
            if (orderOwner != null && customerCar != null && !notCarSelected && orderValid)
            {
                order.CustomerId = orderOwner.CustomerId;
                order.ReceivedDate = DateTime.Today;
                order.EmployeeId = 1;
                order.CarEvidenceNumber = customerCar.CarEvidenceNumber;

                // Text still in the task input becomes a task, so it is not lost. AddTask clears
                // the input and may also append the inspection checklist.
                if (taskDescription != null && taskDescription != string.Empty)
                {
                    AddTask();
                }

                // DoneDate is set to DateTime's default value, DateTime.MinValue.
                order.DoneDate = new DateTime();
                order.Tasks = tasks;

                await Http.PostJsonAsync("api/Orders", order);
                
                if (IsConnected)
                {
                    await SendMessage();
                }

                NavigationManager.NavigateTo("orderInfoes", false);
            }
            else
            {
                // A refused save still sends the hub message.
                if (IsConnected)
                {
                    await SendMessage();
                }


                NavigationManager.NavigateTo("orderAdd", false);
            }
        }

        private void Cancel()
        {
            NavigationManager.NavigateTo("orderInfoes", false);
        }

        /// <summary>
        /// Empty input only navigates. Otherwise the description is added as a task. If it contains
        /// "PREHLIADKA" in any letter case, ControlTask then appends its six fixed tasks, so one
        /// entry yields seven tasks.
        /// </summary>
        private void AddTask()
        {
            if (taskDescription != null && taskDescription != string.Empty)
            {
                WorkTask workTask = new WorkTask();
                workTask.Description = taskDescription;
                tasks.Add(workTask);

                if (taskDescription.ToUpper().Contains("PREHLIADKA"))
                {
                    ControlTask();
                }

                // Clearing the input keeps CreateOrder from adding the same text a second time.
                taskDescription = null;
            }

            NavigationManager.NavigateTo("orderAdd", false);
        }

        /// <summary>
        /// Appends a fixed checklist of six tasks, in this order, after the task that triggered it.
        /// </summary>
        private void ControlTask()
        {
            WorkTask workTask = new WorkTask();
            workTask.Description = "Vymeniť olej a filtre";
            tasks.Add(workTask);

            workTask = new WorkTask();
            workTask.Description = "Pozrieť brzdovú a chladiacu kvapalinu";
            tasks.Add(workTask);

            workTask = new WorkTask();
            workTask.Description = "Pozrieť podvozok";
            tasks.Add(workTask);

            workTask = new WorkTask();
            workTask.Description = "Dofúkať kolesá";
            tasks.Add(workTask);

            workTask = new WorkTask();
            workTask.Description = "Skontrolovať remene";
            tasks.Add(workTask);

            workTask = new WorkTask();
            workTask.Description = "Dofúkať rezervu";
            tasks.Add(workTask);
        }

        private void RemoveTask(WorkTask taskToRemove)
        {
            // Removes only the first entry equal to the given task.
            tasks.Remove(taskToRemove);
        }

        /// <summary>
        /// Turning newCustomer on always leaves newCar on, because a customer not yet stored has no
        /// cars to pick from. Trace: from both false, both become true. From newCar true and
        /// newCustomer false, newCustomer becomes true and newCar stays true. From both true, both
        /// become false.
        /// </summary>
        private void ChangeNewCustomer()
        {
            if (newCar && newCustomer)
            {
                newCar = false;
            }
            else if (!newCar && !newCustomer)
            {
                newCar = true;
            }

            newCustomer = !newCustomer;
        }

        private void ChangeNewCar()
        {
            newCar = !newCar;
        }
    }
}
