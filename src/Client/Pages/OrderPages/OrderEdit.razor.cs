/*
 * Edits one existing order: its customer, car, work tasks, kilometres, employee, hours, invoice
 * number and the parts linked to it. OnInitializedAsync opens a SignalR hub connection whose
 * ReceiveMessage handler reloads the data, then LoadData fetches the order and the customer,
 * employee, part and calendar-day lists over HTTP. BuildRenderTree draws the form and, while
 * drawing, fills the selections still at int.MaxValue from the loaded order. Task edits stay in
 * memory until UpdateOrder validates them, computes the price, saves the customer, order and
 * tasks, and refreshes car check dates and calendar reminders. Parts are saved at once by AddPart
 * and RemoveOrdersPart. Most saving actions then notify the hub and navigate.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.Collections.Generic;

namespace AutoservisSystem.Client.Pages.OrderPages
{
    /// <summary>
    /// The id segment binds to the id parameter, which is used as text in the api/Orders/ URL and
    /// in every navigation back to this page.
    /// </summary>
    [Route("/orderEdit/{id}")]
    public class OrderEdit : ComponentBase, IDisposable
    {
        /// <summary>
        /// Kept as a string and concatenated into URLs without being parsed.
        /// </summary>
        [Parameter] public string id { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private HttpClient Http { get; set; }
        /// <summary>
        /// Starts as an empty Order, so the first render can run before LoadData finishes; its
        /// Tasks may still be null then, which the render checks.
        /// </summary>
        private Order order = new Order();
        /// <summary>
        /// Null until LoadData finishes; while null, the owner and car selects render no options.
        /// </summary>
        Customer[] customers;
        /// <summary>
        /// int.MaxValue means no customer chosen yet. On the first render after loading,
        /// SelectOrderOwner replaces it with the order's customer, and the select's binder
        /// overwrites it when the user picks one.
        /// </summary>
        private int customerId = int.MaxValue;
        /// <summary>
        /// Same int.MaxValue rule; SelectCar fills it from the order's evidence number, but only
        /// while the selected owner is the order's own customer.
        /// </summary>
        private int carId = int.MaxValue;
        /// <summary>
        /// int.MaxValue until SelectEmployee copies the order's employee during the first render
        /// with employees loaded.
        /// </summary>
        private int employeeId = int.MaxValue;
        HubConnection hubConnection;
        /// <summary>
        /// Text of the new-task input. AddTask turns it into a task and resets it to null;
        /// UpdateOrder also adds it if it is left non-empty.
        /// </summary>
        private string taskDescription;
        /// <summary>
        /// False shows the existing-part select; true shows the new-part fields. The render forces
        /// it to true when the part catalogue is empty.
        /// </summary>
        private bool newPart = false;
        /// <summary>
        /// Tasks removed in the form. They are deleted on the server only when UpdateOrder
        /// succeeds, and only if they have a nonzero TaskId.
        /// </summary>
        private List<WorkTask> tasksToDelete = new List<WorkTask>();
        /// <summary>
        /// Loaded from specificDay/2 and used by EventsUpgrade when years is 2, which copies its
        /// Date and CalendarDayId into the reminder.
        /// </summary>
        private CalendarDay daySTK = new CalendarDay();
        /// <summary>
        /// Loaded from specificDay/1 and used by EventsUpgrade when years is 1.
        /// </summary>
        private CalendarDay dayOil = new CalendarDay();
        /// <summary>
        /// Number of pieces for the next AddPart in either mode; reset to 1 after each call.
        /// </summary>
        private int pieces = 1;
        /// <summary>
        /// Fields of a part being entered in new-part mode; replaced by a fresh Part after it is
        /// posted.
        /// </summary>
        private Part part = new Part();
        List<Part> parts;
        /// <summary>
        /// Chosen catalogue part. AddPart does nothing in existing-part mode while this is
        /// int.MaxValue or 0.
        /// </summary>
        private int partId = int.MaxValue;
        /// <summary>
        /// Keyed by PartId (see the lookups in the render and in AddPart). Each value carries the
        /// Pieces count and its own OrdersPartId, which is used for the PUT and DELETE URLs.
        /// </summary>
        Dictionary<int, OrdersPart> ordersParts;
        /// <summary>
        /// Link object that AddPart fills and then replaces with a new one after each use.
        /// </summary>
        OrdersPart ordersPart = new OrdersPart();
        List<Employee> employees;
        /// <summary>
        /// Customer whose cars fill the car select. It is set during render by SelectOrderOwner and
        /// again at the start of UpdateOrder.
        /// </summary>
        private Customer orderOwner;
        /// <summary>
        /// Set by UpdateOrder when an owner is found but carId matches none of that owner's cars;
        /// while true, the render shows the car validation message.
        /// </summary>
        private bool notCarSelected;

        /// <summary>
        /// Renders the order edit form.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer passed first to each builder call is a sequence number. Blazor's diffing
            // matches output by these numbers, so each must stay fixed for its position in the
            // code. New markup needs numbers not used elsewhere, and existing numbers must not be
            // shifted.
            builder.AddMarkupContent(0, "<h2>Úprava zákazky</h2>\n<hr>\n");
            builder.OpenElement(1, "form");

            // owner, car and tasks
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.AddAttribute(4, "style", "max-width:800px; min-width:500px; margin:10px; float:left;");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-8");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-group");
            builder.AddAttribute(9, "style", "max-width:800px; min-width:500px;");
            builder.AddMarkupContent(10, "<label for=\"CustomerID\" class=\"control-label\">Majiteľ</label>\n                ");
            builder.OpenElement(11, "select");
            builder.AddAttribute(12, "name", "number");
            builder.AddAttribute(13, "class", "form-control selectpicker");
            // The select shows customerId formatted as text. The binder parses the chosen option
            // back to int, writes customerId and rerenders. SetUpdatesAttributeName marks value as
            // the attribute this handler changes.
            builder.AddAttribute(14, "value", BindConverter.FormatValue(customerId));
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => customerId = value, customerId));
            builder.SetUpdatesAttributeName("value");
            if (customers != null)
            {
                // Runs on every render after customers load, so orderOwner always follows
                // customerId. On the first such render it also copies the order's CustomerId into
                // customerId.
                SelectOrderOwner();
                if (orderOwner != null)
                {
                    // Placeholder with value int.MaxValue. Picking it restores the no-customer
                    // state, so SelectCustomer in UpdateOrder returns null.
                    builder.OpenElement(16, "option");
                    builder.AddAttribute(17, "value", int.MaxValue);
                    builder.AddMarkupContent(18, "Vyberte zákazníka");
                    builder.CloseElement();
                    foreach (Customer customer in customers)
                    {
                        // The option matching customerId also gets the selected attribute, so the
                        // shown choice matches the bound value.
                        if (customer.CustomerId == customerId)
                        {
                            builder.OpenElement(19, "option");
                            builder.AddAttribute(20, "value", customer.CustomerId);
                            builder.AddAttribute(21, "selected", "selected");
                            builder.AddContent(22, MergeCustomerInfo(customer));
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(23, "option");
                            builder.AddAttribute(24, "value", customer.CustomerId);
                            builder.AddContent(25, MergeCustomerInfo(customer));
                            builder.CloseElement();
                        }
                    }
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(26, "\n            ");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");
            builder.AddMarkupContent(29, "<label for=\"CarID\" class=\"control-label\">Auto</label>\n                ");
            builder.OpenElement(30, "select");
            builder.AddAttribute(31, "name", "number");
            builder.AddAttribute(32, "class", "form-control selectpicker");
            builder.AddAttribute(33, "value", BindConverter.FormatValue(carId));
            builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => carId = value, carId));
            builder.SetUpdatesAttributeName("value");
            if (customers != null)
            {
                // On the first render carId is still int.MaxValue and the owner is the order's
                // customer, so the car stored on the order is preselected. After the user changes
                // owner, this is skipped.
                if (carId == int.MaxValue && orderOwner.CustomerId == order.CustomerId)
                    SelectCar();
                // When the owner differs from the order's customer, the placeholder carries
                // int.MaxValue and is selected. carId keeps any value from the previous owner
                // until the user picks a car; if that id is not among the new owner's cars,
                // UpdateOrder sets notCarSelected.
                if (orderOwner.CustomerId != order.CustomerId)
                {
                    builder.OpenElement(35, "option");
                    builder.AddAttribute(36, "value", int.MaxValue);
                    builder.AddAttribute(37, "selected", "selected");
                    builder.AddContent(38, "Vyberte auto");
                    builder.CloseElement();
                }
                else
                {
                    // For the order's own customer the placeholder carries 0. Choosing it sets
                    // carId to 0, which UpdateOrder accepts only if one of the owner's cars has
                    // that id.
                    builder.OpenElement(39, "option");
                    builder.AddAttribute(40, "value", "0");
                    builder.AddContent(41, "Vyberte auto");
                    builder.CloseElement();
                }
                // Options list only the current owner's cars, valued by CarId and labelled with
                // the evidence number.
                foreach (Car car in orderOwner.Cars)
                {
                    builder.OpenElement(42, "option");
                    builder.AddAttribute(43, "value", car.CarId);
                    builder.AddContent(44, car.CarEvidenceNumber);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            // Reflects the flag from the most recent UpdateOrder; it is not recomputed while
            // rendering.
            if (notCarSelected)
                builder.AddMarkupContent(45, "<div data-bn-type=\"text\" class=\"validation-message\">*Vyberte auto</div>");
            builder.CloseElement();

            builder.AddMarkupContent(46, "\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "form-group");
            builder.AddMarkupContent(49, "<label for=\"Description\" class=\"control-label\">Úlohy</label>");
            if (order.Tasks != null)
            {
                // workTask is captured per iteration, so each button and input edits its own task
                // object in order.Tasks. Nothing is saved until UpdateOrder runs.
                foreach (WorkTask workTask in order.Tasks)
                {
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "input-group mb-3");
                    // The icon shows the task's Done state. Both branches call TaskSetDone, which
                    // flips the flag in memory only.
                    if (workTask.Done)
                    {
                        builder.OpenElement(52, "button");
                        builder.AddAttribute(53, "class", "btn");
                        builder.AddAttribute(54, "type", "button");
                        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaskSetDone(workTask)));
                        builder.AddMarkupContent(56, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" fill=\"currentColor\" class=\"bi bi-check-circle-fill\" viewBox=\"0 0 16 16\" style=\"color:#498205\"><path d=\"M16 8A8 8 0 1 1 0 8a8 8 0 0 1 16 0zm-3.97-3.03a.75.75 0 0 0-1.08.022L7.477 9.417 5.384 7.323a.75.75 0 0 0-1.06 1.06L6.97 11.03a.75.75 0 0 0 1.079-.02l3.992-4.99a.75.75 0 0 0-.01-1.05z\"></path></svg>");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(57, "button");
                        builder.AddAttribute(58, "class", "btn");
                        builder.AddAttribute(59, "type", "button");
                        builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaskSetDone(workTask)));
                        builder.AddMarkupContent(61, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" fill=\"currentColor\" class=\"bi bi-x-circle-fill\" viewBox=\"0 0 16 16\" style=\"color:#a4262c;\"><path d=\"M16 8A8 8 0 1 1 0 8a8 8 0 0 1 16 0zM5.354 4.646a.5.5 0 1 0-.708.708L7.293 8l-2.647 2.646a.5.5 0 0 0 .708.708L8 8.707l2.646 2.647a.5.5 0 0 0 .708-.708L8.707 8l2.647-2.646a.5.5 0 0 0-.708-.708L8 7.293 5.354 4.646z\"></path></svg>");
                        builder.CloseElement();
                    }
                    // Edits the task's Description in place; the change is sent only by
                    // UpdateOrder.
                    builder.OpenElement(62, "input");
                    builder.AddAttribute(63, "form", "Description");
                    builder.AddAttribute(64, "class", "form-control");
                    builder.AddAttribute(65, "value", BindConverter.FormatValue(workTask.Description));
                    builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => workTask.Description = value, workTask.Description));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\n                            ");
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "input-group-append");
                    builder.OpenElement(70, "button");
                    builder.AddAttribute(71, "class", "btn btn-danger");
                    builder.AddAttribute(72, "type", "button");
                    // RemoveTask takes the task out of the list at once and queues it for deletion
                    // on save.
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTask(workTask)));
                    builder.AddMarkupContent(74, "Odstrániť");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\n                        <br>");
                }
            }
            // Input for a new task; its text waits in taskDescription until the add button or
            // UpdateOrder consumes it.
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "form", "Description");
            builder.AddAttribute(78, "class", "form-control");
            builder.AddAttribute(79, "value", BindConverter.FormatValue(taskDescription));
            builder.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => taskDescription = value, taskDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(81, "\n                <br>\n                ");
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "class", "btn btn-primary");
            // AddTask appends the task in memory and navigates to this page's own route.
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTask));
            builder.AddAttribute(85, "type", "button");
            builder.AddMarkupContent(86, "Pridať úlohu");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // kilometres, employee, hours and order parts
            builder.AddMarkupContent(87, "\n    ");
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "row");
            builder.AddAttribute(90, "style", "max-width:500px; min-width:400px; margin:10px; float:left;");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "col-md-8");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "form-group");
            builder.AddMarkupContent(95, "<label for=\"Kilometres\" class=\"control-label\">Kilometre</label>\n                ");
            builder.OpenElement(96, "input");
            builder.AddAttribute(97, "form", "Kilometres");
            builder.AddAttribute(98, "class", "form-control");
            builder.AddAttribute(99, "value", BindConverter.FormatValue(order.Kilometres));
            // Kilometres is an int; UpdateOrder refuses to save while it is not above 0.
            builder.AddAttribute(100, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => order.Kilometres = value, order.Kilometres));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The warning shows while Kilometres is 0, matching one of UpdateOrder's save
            // conditions.
            if (order.Kilometres == 0)
                builder.AddMarkupContent(101, "<div data-bn-type=\"text\" class=\"validation-message\">*Zadajte kilometre</div>");
            builder.CloseElement();

            builder.AddMarkupContent(102, "\n            ");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "form-group");
            builder.AddMarkupContent(105, "<label for=\"employeeId\" class=\"control-label\">Pracovník</label>\n                ");
            builder.OpenElement(106, "select");
            builder.AddAttribute(107, "name", "employeeId");
            builder.AddAttribute(108, "class", "form-control selectpicker");
            builder.AddAttribute(109, "value", BindConverter.FormatValue(employeeId));
            builder.AddAttribute(110, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => employeeId = value, employeeId));
            builder.SetUpdatesAttributeName("value");
            if (employees != null)
            {
                // On the first render with employees loaded, the order's employee is preselected;
                // later renders keep the user's choice.
                if (employeeId == int.MaxValue)
                    SelectEmployee();
                foreach (Employee employee in employees)
                {
                    if (employee.EmployeeId == employeeId)
                    {
                        builder.OpenElement(111, "option");
                        builder.AddAttribute(112, "value", employee.EmployeeId);
                        builder.AddAttribute(113, "selected", "selected");
                        builder.AddContent(114, employee.Name);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(115, "option");
                        builder.AddAttribute(116, "value", employee.EmployeeId);
                        builder.AddContent(117, employee.Name);
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(118, "\n            ");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "form-group");
            builder.AddMarkupContent(121, "<label for=\"Hours\" class=\"control-label\">Počet hodín</label>\n                ");
            builder.OpenElement(122, "input");
            builder.AddAttribute(123, "form", "Hours");
            builder.AddAttribute(124, "class", "form-control");
            builder.AddAttribute(125, "value", BindConverter.FormatValue(order.Hours));
            // Hours is a double and is multiplied by the hourly rate in SetPrice.
            builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => order.Hours = value, order.Hours));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The linked-parts list renders only when the catalogue has parts, because each
            // entry's name and price come from the catalogue.
            if (parts != null && parts.Count != 0)
            {
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "form-group");
                if (ordersParts != null && ordersParts.Count != 0)
                {
                    builder.AddMarkupContent(129, "<label for=\"part\" class=\"control-label\">Diely:</label>\n                        <br>");
                    // item is a PartId, the key of ordersParts, and it is also the key passed to
                    // RemoveOrdersPart.
                    foreach (int item in ordersParts.Keys)
                    {
                        // The catalogue entry for this PartId supplies name, price and part
                        // number; the piece count comes from the ordersParts value.
                        Part listedPart = parts.Where(p => p.PartId == item).FirstOrDefault();
                        builder.OpenElement(130, "label");
                        builder.AddAttribute(131, "for", "item");
                        builder.OpenElement(132, "b");
                        builder.AddContent(133, listedPart.Name);
                        builder.AddContent(134, " Cena:");
                        builder.AddContent(135, listedPart.Price);
                        builder.AddMarkupContent(136, " €/ks");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(137, "\n                                ");
                        builder.OpenElement(138, "div");
                        builder.OpenElement(139, "label");
                        builder.AddAttribute(140, "for", "count");
                        builder.AddAttribute(141, "style", "margin-top:10px;");
                        builder.AddContent(142, listedPart.PartNumber);
                        builder.AddContent(143, " - ");
                        builder.AddContent(144, ordersParts[item].Pieces);
                        builder.AddContent(145, " ks");
                        builder.CloseElement();
                        builder.AddMarkupContent(146, "\n                                    ");
                        builder.OpenElement(147, "button");
                        builder.AddAttribute(148, "class", "btn btn-danger");
                        builder.AddAttribute(149, "style", "float:right;");
                        builder.AddAttribute(150, "type", "button");
                        // Unlike tasks, a linked part is deleted on the server as soon as this
                        // button is clicked.
                        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOrdersPart(item)));
                        builder.AddMarkupContent(152, "Odstrániť");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(153, "\n                                <br>");
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // invoice number and adding parts
            builder.AddMarkupContent(154, "\n    ");
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "row");
            builder.AddAttribute(157, "style", "max-width:500px; min-width:400px; margin:10px; float:left;");
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "col-md-8");

            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "form-group");
            builder.AddMarkupContent(162, "<label for=\"InvoiceNumber\" class=\"control-label\">Číslo faktúry</label>\n                ");
            builder.OpenElement(163, "input");
            builder.AddAttribute(164, "form", "InvoiceNumber");
            builder.AddAttribute(165, "class", "form-control");
            builder.AddAttribute(166, "value", BindConverter.FormatValue(order.InvoiceNumber));
            // InvoiceNumber is bound as an int and saved with the order in UpdateOrder.
            builder.AddAttribute(167, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => order.InvoiceNumber = value, order.InvoiceNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(168, "\n            ");
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "form-group");
            builder.AddMarkupContent(171, "<label for=\"part\" class=\"control-label\">Pridať diel</label>");
            if (parts != null && parts.Count != 0)
            {
                // Both buttons call SetNewPart, which flips newPart; only the label differs
                // between the modes.
                if (!newPart)
                {
                    builder.OpenElement(172, "div");
                    builder.AddAttribute(173, "class", "form-group");
                    builder.OpenElement(174, "button");
                    builder.AddAttribute(175, "class", "btn btn-primary");
                    builder.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetNewPart));
                    builder.AddAttribute(177, "type", "button");
                    builder.AddMarkupContent(178, "Nový diel");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(179, "div");
                    builder.AddAttribute(180, "class", "form-group");
                    builder.OpenElement(181, "button");
                    builder.AddAttribute(182, "class", "btn btn-primary");
                    builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetNewPart));
                    builder.AddAttribute(184, "type", "button");
                    builder.AddMarkupContent(185, "Existujúci diel");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The existing-part select is drawn only in existing-part mode and writes the
                // chosen PartId into partId.
                if (!newPart)
                {
                    builder.OpenElement(186, "select");
                    builder.AddAttribute(187, "name", "part");
                    builder.AddAttribute(188, "class", "form-control selectpicker");
                    builder.AddAttribute(189, "value", BindConverter.FormatValue(partId));
                    builder.AddAttribute(190, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => partId = value, partId));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(191, "option");
                    builder.AddAttribute(192, "value");
                    builder.AddContent(193, "Vyberte diel");
                    builder.CloseElement();
                    foreach (Part existingPart in parts)
                    {
                        builder.OpenElement(194, "option");
                        builder.AddAttribute(195, "value", existingPart.PartId);
                        builder.AddContent(196, existingPart.PartNumber);
                        builder.AddContent(197, " - ");
                        builder.AddContent(198, existingPart.Price);
                        builder.AddMarkupContent(199, " €/ks");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            else
            {
                // With no catalogue parts there is nothing to select, so the new-part fields are
                // forced on.
                newPart = true;
            }
            builder.CloseElement();

            // The new-part fields appear only after an owner is resolved and while the part object
            // exists.
            if (newPart && orderOwner != null && part != null)
            {
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "form-group");
                builder.AddMarkupContent(202, "<label for=\"Name\" class=\"control-label\">Názov dielu</label>\n                        ");
                builder.OpenElement(203, "input");
                builder.AddAttribute(204, "form", "Name");
                builder.AddAttribute(205, "class", "form-control");
                builder.AddAttribute(206, "value", BindConverter.FormatValue(part.Name));
                builder.AddAttribute(207, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => part.Name = value, part.Name));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(208, "\n                    ");
                builder.OpenElement(209, "div");
                builder.AddAttribute(210, "class", "form-group");
                builder.AddMarkupContent(211, "<label for=\"PartNumber\" class=\"control-label\">Sériové číslo</label>\n                        ");
                builder.OpenElement(212, "input");
                builder.AddAttribute(213, "form", "PartNumber");
                builder.AddAttribute(214, "class", "form-control");
                builder.AddAttribute(215, "value", BindConverter.FormatValue(part.PartNumber));
                // PartNumber is bound as an int, so the field takes whole numbers.
                builder.AddAttribute(216, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => part.PartNumber = value, part.PartNumber));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(217, "\n                    ");
                builder.OpenElement(218, "div");
                builder.AddAttribute(219, "class", "form-group");
                builder.AddMarkupContent(220, "<label for=\"Supplier\" class=\"control-label\">Dodávateľ</label>\n                        ");
                builder.OpenElement(221, "input");
                builder.AddAttribute(222, "form", "Supplier");
                builder.AddAttribute(223, "class", "form-control");
                builder.AddAttribute(224, "value", BindConverter.FormatValue(part.Supplier));
                builder.AddAttribute(225, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => part.Supplier = value, part.Supplier));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(226, "\n                    ");
                builder.OpenElement(227, "div");
                builder.AddAttribute(228, "class", "form-group");
                builder.AddMarkupContent(229, "<label for=\"CarBrand\" class=\"control-label\">Značka</label>\n                        ");
                builder.OpenElement(230, "input");
                builder.AddAttribute(231, "form", "CarBrand");
                builder.AddAttribute(232, "class", "form-control");
                builder.AddAttribute(233, "value", BindConverter.FormatValue(part.Brand));
                builder.AddAttribute(234, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => part.Brand = value, part.Brand));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(235, "\n                    ");
                builder.OpenElement(236, "div");
                builder.AddAttribute(237, "class", "form-group");
                builder.AddMarkupContent(238, "<label for=\"Price\" class=\"control-label\">Cena</label>\n                        ");
                builder.OpenElement(239, "input");
                builder.AddAttribute(240, "form", "Price");
                builder.AddAttribute(241, "class", "form-control");
                builder.AddAttribute(242, "value", BindConverter.FormatValue(part.Price));
                // Price is a double; SetPrice multiplies it by the linked piece count.
                builder.AddAttribute(243, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => part.Price = value, part.Price));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(244, "<br>\n            ");
            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "form-group");
            builder.AddMarkupContent(247, "<label for=\"pieces\" class=\"control-label\">Počet kusov</label>\n                ");
            builder.OpenElement(248, "input");
            builder.AddAttribute(249, "form", "pieces");
            builder.AddAttribute(250, "class", "form-control");
            // One piece-count input serves both the new-part and existing-part modes of AddPart.
            builder.AddAttribute(251, "value", BindConverter.FormatValue(pieces));
            builder.AddAttribute(252, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => pieces = value, pieces));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(253, "\n            <br>\n            ");
            builder.OpenElement(254, "div");
            builder.AddAttribute(255, "class", "form-group");
            builder.OpenElement(256, "button");
            builder.AddAttribute(257, "class", "btn btn-primary");
            builder.AddAttribute(258, "type", "button");
            // AddPart saves immediately, separately from the Save button.
            builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPart));
            builder.AddMarkupContent(260, "Pridať diel");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(261, "\n            ");
            builder.OpenElement(262, "div");
            builder.AddAttribute(263, "class", "row");
            builder.AddAttribute(264, "style", "margin: 1px;");
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "form-group");
            builder.OpenElement(267, "input");
            builder.AddAttribute(268, "type", "button");
            builder.AddAttribute(269, "class", "btn btn-success");
            // UpdateOrder validates and saves the order, tasks, customer and related car data.
            builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateOrder));
            builder.AddAttribute(271, "value", "Uložiť");
            builder.CloseElement();
            builder.AddMarkupContent(272, "\n                    ");
            builder.OpenElement(273, "input");
            builder.AddAttribute(274, "type", "button");
            builder.AddAttribute(275, "class", "btn btn-danger");
            // No request is sent, so task changes kept only in memory are not stored.
            builder.AddAttribute(276, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(277, "value", "Zrušiť");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The ReceiveMessage handler is registered before StartAsync, and LoadData is awaited only
        /// after the connection has started.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The hub URL is resolved against the app's base address.
            hubConnection = new HubConnectionBuilder()
                .WithUrl(NavigationManager.ToAbsoluteUri("/OrderHub"))
                .Build();

            // CallLoadData starts a reload without waiting. StateHasChanged renders the current
            // data at once, and LoadData renders again after all of its requests finish.
            hubConnection.On("ReceiveMessage", () =>
            {
                CallLoadData();
                StateHasChanged();
            });

            await hubConnection.StartAsync();
            await LoadData();
        }
        /// <summary>
        /// Runs LoadData on the thread pool and returns at once; the caller does not wait for it to
        /// complete.
        /// </summary>
        private void CallLoadData()
        {
            Task.Run(async () =>
            {
                await LoadData();
            });
        }
        /// <summary>
        /// Every SendMessage call in this component is guarded by this check.
        /// </summary>
        public bool IsConnected =>
            hubConnection.State == HubConnectionState.Connected;

        /// <summary>
        /// Invokes the hub method SendMessage with no arguments; this page responds to the hub's
        /// ReceiveMessage by reloading.
        /// </summary>
        private async Task SendMessage()
        {
            await hubConnection.SendAsync("SendMessage");
        }
        /// <summary>
        /// Closes the hub connection when the component is removed.
        /// </summary>
        public void Dispose()
        {
            hubConnection.DisposeAsync();
        }
        /// <summary>
        /// Loads the order and the customers, calendar days, employees and parts.
        /// </summary>
        protected async Task LoadData()
        {
            // The order is fetched first because the ordersParts URL needs order.OrderId.
            // Replacing order discards task edits kept only in memory. The chosen customerId,
            // carId and employeeId are not reset, so they keep their current values across a
            // reload.
            order = await Http.GetJsonAsync<Order>("api/Orders/" + id);
            customers = await Http.GetFromJsonAsync<Customer[]>("api/Customers");
            // Days 1 and 2 are fetched into dayOil and daySTK, matching the years values 1 and 2
            // that EventsUpgrade receives.
            dayOil = await Http.GetJsonAsync<CalendarDay>("api/CalendarDays/specificDay/" + 1);
            daySTK = await Http.GetJsonAsync<CalendarDay>("api/CalendarDays/specificDay/" + 2);
            employees = await Http.GetFromJsonAsync<List<Employee>>("api/Employees");
            ordersParts = await Http.GetFromJsonAsync<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId);
            parts = await Http.GetFromJsonAsync<List<Part>>("api/Parts");
            StateHasChanged();
        }
        /// <summary>
        /// Refreshes only the linked parts and the catalogue after part changes, leaving the order
        /// and its task edits untouched.
        /// </summary>
        protected async Task LoadParts()
        {
            ordersParts = await Http.GetFromJsonAsync<Dictionary<int, OrdersPart>>("api/OrdersParts/orderId/" + order.OrderId);
            parts = await Http.GetFromJsonAsync<List<Part>>("api/Parts");
            StateHasChanged();
        }
        /// <summary>
        /// Merge customer information to display.
        /// </summary>
        /// <param name="customer">Customer who will be selected</param>
        /// <returns>String for displaying in select</returns>
        private string MergeCustomerInfo(Customer customer)
        {
            // Builds the option label as surname, name, a comma and the mobile number; the catch
            // branch leaves the name out.
            try
            {
                return customer.Surname + " " + customer.Name + ", " + customer.MobileNumber;
            }
            catch
            {
                return customer.Surname + ", " + customer.MobileNumber;
            }
        }
        /// <summary>
        /// Update selected order
        /// </summary>
        public async Task UpdateOrder()
        {
            // Resolves the owner from the selected customerId, then scans that owner's cars for
            // carId. When an owner is found, notCarSelected ends true unless a car matches; when
            // no owner is found, the flag keeps its previous value.
            Car actualCar = null;
            orderOwner = SelectCustomer(customerId);
            if (orderOwner != null)
            {
                notCarSelected = true;
                foreach (Car car in orderOwner.Cars)
                {
                    if (car.CarId == carId)
                    {
                        notCarSelected = false;
                        actualCar = car;
                        break;
                    }
                }
            }
            // Text typed but not yet added becomes a task here, so it counts toward the
            // Tasks.Count check below.
            if (taskDescription != null && taskDescription != string.Empty)
            {
                AddTask();
            }
            // Every condition must hold to save. For example, with Kilometres at 0 the else branch
            // runs: nothing is saved, the hub is notified and the page navigates to its own route.
            if (customerId != int.MaxValue && carId != int.MaxValue && !notCarSelected && order.Tasks.Count > 0 && order.Kilometres > 0)
            {
                // The order is added to the owner's Orders before the customer PUT below sends the
                // owner.
                orderOwner.Orders.Add(order);
                order.CustomerId = customerId;
                order.CarEvidenceNumber = actualCar.CarEvidenceNumber;
                order.EmployeeId = employeeId;
                // SetPrice needs actualCar, which is non-null here because notCarSelected is false
                // only after a car matched.
                SetPrice(order, actualCar);

                // The order counts as done only when no task is undone; DoneDate is then today's
                // date with no time. Otherwise DoneDate goes back to its default.
                if (order.Tasks.Where(t => !t.Done).FirstOrDefault() is null)
                {
                    order.Done = true;
                    order.DoneDate = DateTime.Now.Date;
                }
                else
                {
                    order.DoneDate = default;
                    order.Done = false;
                }
                // The customer is saved first, then the order, then each task in the loop below.
                await Http.PutJsonAsync("api/Customers/" + orderOwner.CustomerId, orderOwner);
                await Http.PutJsonAsync("api/Orders/" + order.OrderId, order);

                foreach (WorkTask task in order.Tasks)
                {
                    // The check runs on every save for each done task whose description contains
                    // STK in any case. Each such task re-stamps LastSTK with today, updates the
                    // reminder and PUTs the car. One description can match both checks.
                    if (task.Description.ToUpper().Contains("STK") && task.Done)
                    {
                        actualCar.LastSTK = DateTime.Today;
                        await EventsUpgrade(2, actualCar, task.Description);
                        await Http.PutJsonAsync("api/Cars/" + actualCar.CarId, actualCar);
                    }
                    if (task.Description.ToUpper().Contains("PREHLIADKA") && task.Done)
                    {
                        actualCar.LastOilChange = DateTime.Today;
                        await EventsUpgrade(1, actualCar, task.Description);
                        await Http.PutJsonAsync("api/Cars/" + actualCar.CarId, actualCar);
                    }
                    // A TaskId of 0 marks a task not yet on the server; it gets this OrderId and
                    // is POSTed. Others are PUT by their id.
                    if (task.TaskId == 0)
                    {
                        task.OrderId = order.OrderId;
                        await Http.PostJsonAsync("api/Tasks", task);
                    }
                    else
                    {
                        await Http.PutJsonAsync("api/Tasks/" + task.TaskId, task);
                    }
                }

                // Removed tasks that never reached the server (TaskId 0) need no request and are
                // skipped.
                foreach (WorkTask task in tasksToDelete)
                {
                    if (task.TaskId != 0)
                        await Http.DeleteAsync("api/Tasks/" + task.TaskId);
                }
                if (IsConnected)
                    await SendMessage();
                // After a successful save the user goes to the orderInfoes page.
                NavigationManager.NavigateTo("orderInfoes");
            }
            else
            {
                if (IsConnected)
                    await SendMessage();
                // Stays on this order's route so the validation messages for the car and
                // kilometres can show.
                NavigationManager.NavigateTo("orderEdit/" + id);
            }
        }

        /// <summary>
        /// Creates or updates the calendar event for the car's next inspection or oil change.
        /// </summary>
        /// <param name="years">Kind of check, 2 for STK and 1 for oil change</param>
        /// <param name="actualCar">Car of the order</param>
        /// <param name="description">Description of the done task</param>
        public async Task EventsUpgrade(int years, Car actualCar, string description)
        {
            // The task text is reduced to the kind of check that years names. The existing
            // reminder is then found by that keyword, and the description is rebuilt from the
            // keyword, the evidence number, the surname and the phone number.
            if (years == 2)
            {
                description = "STK";
            }
            if (years == 1)
            {
                description = "Prehliadka";
            }
            // Finds the first reminder of this owner for this car whose description contains the
            // keyword, ignoring case. With years 1 the keyword is Prehliadka; with years 2 it is
            // STK.
            var calendarEvent = orderOwner.CalendarEvents.Where(c => c.CarId == actualCar.CarId).Where(c => c.CustomerId == orderOwner.CustomerId).Where(c => c.Description.ToUpper().Contains(description.ToUpper())).FirstOrDefault();
            if (calendarEvent is null)
            {
                // No matching reminder exists, so a new one is built and POSTed. Its date and day
                // id come from daySTK or dayOil by years; any other years value leaves them unset.
                calendarEvent = new CalendarEvent()
                {
                    CarId = actualCar.CarId,
                    CustomerId = orderOwner.CustomerId,
                    Description = description + " " + actualCar.CarEvidenceNumber + " " + orderOwner.Surname + " " + orderOwner.MobileNumber
                };
                if (years == 2)
                {
                    calendarEvent.DateFrom = daySTK.Date;
                    calendarEvent.CalendarDayId = daySTK.CalendarDayId;
                }
                if (years == 1)
                {
                    calendarEvent.DateFrom = dayOil.Date;
                    calendarEvent.CalendarDayId = dayOil.CalendarDayId;
                }
                await Http.PostJsonAsync("api/CalendarEvents", calendarEvent);
            }
            else
            {
                // An existing reminder is rewritten the same way and PUT by its CalendarEventId.
                calendarEvent.CarId = actualCar.CarId;
                calendarEvent.CustomerId = orderOwner.CustomerId;
                calendarEvent.Description = description + " " + actualCar.CarEvidenceNumber + " " + orderOwner.Surname + " " + orderOwner.MobileNumber;
                if (years == 2)
                {
                    calendarEvent.DateFrom = daySTK.Date;
                    calendarEvent.CalendarDayId = daySTK.CalendarDayId;
                }
                if (years == 1)
                {
                    calendarEvent.DateFrom = dayOil.Date;
                    calendarEvent.CalendarDayId = dayOil.CalendarDayId;
                }
                await Http.PutJsonAsync("api/CalendarEvents/" + calendarEvent.CalendarEventId, calendarEvent);
            }
            // Calendar changes are announced to the hub separately from the order save notice.
            if (IsConnected)
                await SendMessage();
        }

        /// <summary>
        /// Cancel editing
        /// </summary>
        private void Cancel()
        {

            // Leaves without any request.
            NavigationManager.NavigateTo("orderInfoes");
        }
        /// <summary>
        /// Displays selected owner if it was changed
        /// </summary>
        private void SelectOrderOwner()
        {
            // The first call copies the order's customer into customerId; later calls follow the
            // user's choice. FirstOrDefault yields null for an unknown id, such as int.MaxValue,
            // and the render checks for that.
            if (customerId == int.MaxValue)
            {
                customerId = customers.Where(c => c.CustomerId == order.CustomerId).FirstOrDefault().CustomerId;
                orderOwner = customers.Where(c => c.CustomerId == customerId).FirstOrDefault();
            }
            else
                orderOwner = customers.Where(c => c.CustomerId == customerId).FirstOrDefault();
        }
        /// <summary>
        /// Displays selected employee
        /// </summary>
        private void SelectEmployee()
        {
            // Copies the order's EmployeeId into employeeId by looking it up in the loaded list.
            employeeId = employees.Where(e => e.EmployeeId == order.EmployeeId).FirstOrDefault().EmployeeId;
        }
        /// <summary>
        /// Gets customer from the loaded customers by id
        /// </summary>
        /// <param name="customerId">Id of the customer</param>
        /// <returns>Found customer or null</returns>
        private Customer SelectCustomer(int customerId)
        {
            // Returns null when no loaded customer has that id, for example the int.MaxValue
            // placeholder.
            return customers.Where(c => c.CustomerId == customerId).FirstOrDefault();
        }
        /// <summary>
        /// Select car for checking selected car to order.
        /// </summary>
        private void SelectCar()
        {
            // The order keeps only the evidence number, so the car is found by that number and its
            // CarId is stored.
            carId = orderOwner.Cars.Where(c => c.CarEvidenceNumber == order.CarEvidenceNumber).FirstOrDefault().CarId;
        }
        /// <summary>
        /// Add description task to order.
        /// </summary>
        private void AddTask()
        {
            // A non-empty description becomes a task with Done false and no TaskId set, so
            // UpdateOrder POSTs it as new. A description containing PREHLIADKA in any case also
            // appends the standard tasks after it. Navigation to this page's route happens even
            // when the text is empty.
            if (taskDescription != null && taskDescription != String.Empty)
            {
                WorkTask task = new WorkTask { Description = taskDescription, Done = false };
                order.Tasks.Add(task);
                if (taskDescription.ToUpper().Contains("PREHLIADKA"))
                    ControlTask();
                taskDescription = null;
            }
            NavigationManager.NavigateTo("orderEdit/" + id);
        }
        /// <summary>
        /// Puts standard control task top models.
        /// </summary>
        private void ControlTask()
        {
            // Appends six fixed tasks, each left with its default Done value and no TaskId, so
            // they are POSTed on the next successful save.
            WorkTask task = new WorkTask { Description = "Vymeniť olej a filtre" };
            order.Tasks.Add(task);
            task = new WorkTask { Description = "Pozrieť brzdovú a chladiacu kvapalinu" };
            order.Tasks.Add(task);
            task = new WorkTask { Description = "Pozrieť podvozok" };
            order.Tasks.Add(task);
            task = new WorkTask { Description = "Dofúkať kolesá" };
            order.Tasks.Add(task);
            task = new WorkTask { Description = "Skontrolovať remene" };
            order.Tasks.Add(task);
            task = new WorkTask { Description = "Dofúkať rezervu" };
            order.Tasks.Add(task);
        }
        /// <summary>
        /// Removing task from order.
        /// </summary>
        /// <param name="taskToRemove">Removing task.</param>
        private void RemoveTask(WorkTask taskToRemove)
        {
            // The task is queued before it is taken out of order.Tasks, so UpdateOrder can still
            // delete it on the server.
            tasksToDelete.Add(taskToRemove);
            order.Tasks.Remove(taskToRemove);
        }
        /// <summary>
        /// Set done attribute in wokr task
        /// </summary>
        /// <param name="task">Selected task.</param>
        private void TaskSetDone(WorkTask task)
        {
            // Flips the flag in memory only; UpdateOrder later derives order.Done from all the
            // flags.
            task.Done = !task.Done;
        }

        //orders parts methosd
        /// <summary>
        /// Use for displaing part creation form.
        /// </summary>
        private void SetNewPart()
        {
            // Toggles between the existing-part select and the new-part fields.
            newPart = !newPart;
        }
        /// <summary>
        /// Add spare part to order.
        /// </summary>
        public async Task AddPart()
        {
            // In new-part mode the link rides inside the new part's OrdersParts and goes in one
            // POST; fresh objects replace both afterwards, then the lists reload. In existing mode
            // an already linked part gets its pieces added, for example 3 plus 2 gives 5, and is
            // PUT without a reload. An unlinked part gets a new link POSTed, then the lists
            // reload.
            ordersPart.OrderId = order.OrderId;
            if (newPart)
            {
                ordersPart.Pieces = pieces;
                if (part.OrdersParts == null)
                    part.OrdersParts = new List<OrdersPart>();
                part.OrdersParts.Add(ordersPart);
                await Http.PostJsonAsync("api/Parts", part);
                part = new Part();
                ordersPart = new OrdersPart();
                await LoadParts();
            }
            else
            {
                if (partId != int.MaxValue && partId != 0)
                {
                    ordersPart.PartId = partId;
                    if (ordersParts.ContainsKey(ordersPart.PartId))
                    {
                        ordersParts[ordersPart.PartId].Pieces += pieces;
                        await Http.PutJsonAsync("api/OrdersParts/" + ordersParts[ordersPart.PartId].OrdersPartId, ordersParts[ordersPart.PartId]);
                    }
                    else
                    {
                        ordersPart.Pieces = pieces;
                        await Http.PostJsonAsync("api/OrdersParts", ordersPart);
                        await LoadParts();
                    }
                    ordersPart = new OrdersPart();
                }
            }
            // Resets the count for the next part in either mode.
            pieces = 1;
            if (IsConnected)
                await SendMessage();
            NavigationManager.NavigateTo("orderEdit/" + id);
        }
        /// <summary>
        /// Remove ordersPart from database and ordersParts list
        /// </summary>
        /// <param name="key">Selected key.</param>
        public async Task RemoveOrdersPart(int key)
        {
            // Deletes on the server by the link's own OrdersPartId, then drops the key locally
            // without reloading.
            await Http.DeleteAsync("api/OrdersParts/" + ordersParts[key].OrdersPartId);
            ordersParts.Remove(key);
            if (IsConnected)
                await SendMessage();
            NavigationManager.NavigateTo("orderEdit/" + id);
        }
        /// <summary>
        /// Sets price for order.
        /// </summary>
        private void SetPrice(Order _order, Car _car)
        {
            // Labour is the hourly rate times Hours, plus each linked part's Pieces times its
            // catalogue Price. For example, a non-van car with 2.5 hours gives 50; two pieces at
            // 15.0 add 30, for a Price of 80.
            if (_car.Van)
                _order.Price = 22 * _order.Hours;
            else
                _order.Price = 20 * _order.Hours;
            foreach (int item in ordersParts.Keys)
            {
                // Finds the catalogue entry for each linked PartId to get its unit price.
                var part = parts.Where(p => p.PartId == item).FirstOrDefault();
                _order.Price += ordersParts[item].Pieces * part.Price;
            }
        }
    }
}
