/*
 * Renders the detail panel for one car, which CarInfoes places under that car's table row, showing
 * engine number, power, volume, year of production, last oil change and last STK date. Each field
 * falls back to a dash cell when it holds its default value: null for the engine number, 0 for the
 * numbers and the default DateTime for the two dates. The Collapsed parameter only adds the
 * Bootstrap collapse class, so the markup is built either way and hiding is left to the
 * stylesheet.
 */
using AutoservisSystem.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Net.Http;
using System.Net.Http.Json;

namespace AutoservisSystem.Client.Pages.CarPages
{
    public class CarMoreInfoes : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private HttpClient Http { get; set; }
        /// <summary>
        /// Supplied by the parent on every render. When it is null, only the empty outer div is
        /// rendered.
        /// </summary>
        [Parameter]
        public Car Car { get; set; }
        /// <summary>
        /// The default true hides the panel. CarInfoes always passes its map value, which is false
        /// right after the first click.
        /// </summary>
        [Parameter]
        public bool Collapsed { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Example: Collapsed true gives the class "panel collapse ", and false gives "panel
            // ". Only the collapse class changes visibility.
            builder.AddAttribute(1, "class", "panel " + (Collapsed ? "collapse" : "") + " ");
            if (Car != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "panel-body");
                builder.AddAttribute(4, "style", "padding-top: 15px;");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "container-fluid");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "row col-lg-16");

                // The fallback cells use different column classes from the filled ones, so the
                // grid widths shift with which fields are present.
                if (Car.EngineNumber != null)
                {
                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "class", "col-md-2 col-lg-3");
                    builder.AddMarkupContent(11, "<b>Číslo motora:</b> ");
                    builder.AddContent(12, Car.EngineNumber);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(13, "<div class=\"col-md-2 col-lg-2\"><b>Číslo motora:</b> -</div>");
                }

                // Zero is treated as unknown, so a stored power of 0 kW also shows a dash.
                if (Car.EngigePowerInKW != 0)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "col-md-1 col-sm-1 col-lg-1");
                    builder.AddMarkupContent(16, "<b>Výkon(kW):</b>");
                    builder.AddContent(17, Car.EngigePowerInKW);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(18, "<div class=\"col-md-1 col-lg-1\"><b>Výkon:</b> -</div>");
                }

                if (Car.EngineVolume != 0)
                {
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "col-md-2 col-sm-3 col-lg-2");
                    builder.AddMarkupContent(21, "<b>Objem(cm<sup>3</sup>):</b> ");
                    builder.AddContent(22, Car.EngineVolume);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(23, "<div class=\"col-md-2 col-lg-1\"><b>Objem:</b> -</div>");
                }

                if (Car.YearOfProduction != 0)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "col-md-2 col-lg-2");
                    builder.AddMarkupContent(26, "<b>Rok výroby:</b> ");
                    builder.AddContent(27, Car.YearOfProduction);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(28, "<div class=\"col-md-2 col-lg-2\"><b>Rok výroby:</b> -</div>");
                }

                // A DateTime that was never set equals DateTime.MinValue, whose date formats as
                // 01.01.0001, so comparing the formatted text detects that default. Dots are
                // literal characters in this custom format.
                if (!Car.LastOilChange.Date.ToString("dd.MM.yyyy").Equals("01.01.0001"))
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "col-md-2 col-lg-2");
                    builder.AddMarkupContent(31, "<b>Výmena oleja:</b> ");
                    builder.AddContent(32, Car.LastOilChange.ToString("dd.MM.yyyy"));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(33, "<div class=\"col-md-2 col-lg-2\"><b>Výmena oleja:</b> -</div>");
                }

                // Same default check for the STK date. The value shown is formatted from LastSTK
                // itself, and the format drops any time part.
                if (!Car.LastSTK.Date.ToString("dd.MM.yyyy").Equals("01.01.0001"))
                {
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "col-md-2 col-lg-2");
                    builder.AddMarkupContent(36, "<b>STK výkonaná:</b> ");
                    builder.AddContent(37, Car.LastSTK.ToString("dd.MM.yyyy"));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(38, "<div class=\"col-md-2 col-lg-2\"><b>STK výkonaná:</b> -</div>");
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The break sits inside the Car check, so a null Car adds no spacing.
                builder.AddMarkupContent(39, "\n        <br>");
            }
            builder.CloseElement();
        }
    }
}
