/*
 * Exercises the licence activator window end to end, as a user would. Each test builds the form
 * with command-line style arguments, shows it and pumps the message loop so that load-time
 * handlers run. It then finds controls by their designer names and checks their text and
 * visibility. A product argument selects that entry in the combo box and brings up its licence
 * status, while an unknown argument brings up a modal error box that a timer closes. Activation
 * goes through LexActivator, and the test waits for the result by polling the connect label while
 * it keeps pumping events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cryptlex;
using onlineactivator;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// Drives the activator form as a user does; needs a display (xvfb-run).
    /// </summary>
    [Collection("WinForms")]
    public class ActivatorTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls recursively. Single throws when zero or several controls
            // match, so a renamed designer control fails the test here instead of yielding null.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static activator Open(params string[] args)
        {
            var form = new activator(args);
            form.Show();
            // DoEvents runs the messages queued by Show, such as the Load handler, before any
            // assertion reads the controls.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ArgumentPreselectsTheProductAndShowsItsLicenceState()
        {
            using (var form = Open("GarreNex"))
            {
                Assert.Equal("GarreNex : " + globalVar.appName, form.Text);
                Assert.Equal("GarreNex", Find<ComboBox>(form, "cbProducts").Text);
                Assert.Equal("Product is not activated!", Find<Label>(form, "lblStatus").Text);
                Assert.True(Find<Label>(form, "lblStatus").Visible);
            }
        }

        [Fact]
        public void WithoutArgumentNothingIsPreselectedUntilTheUserPicks()
        {
            using (var form = Open())
            {
                var products = Find<ComboBox>(form, "cbProducts");
                Assert.Equal(-1, products.SelectedIndex);
                Assert.False(Find<Label>(form, "lblStatus").Visible);
                // Setting the index in code fires the selection handler, which fills in the
                // licence status just as a user pick does.
                products.SelectedIndex = 0;
                Assert.Equal("Product is not activated!", Find<Label>(form, "lblStatus").Text);
            }
        }

        [Fact]
        public void UnknownArgumentShowsTheConfigurationError()
        {
            string shown = null;
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            // Nothing else pumps messages here except the modal error box, so this timer only
            // ticks while that box is open during construction. It finds the box, records its text
            // and closes it, which lets the constructor return.
            closer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is activator) && f.Text == "Error found");
                if (box != null)
                {
                    // Mono draws the message itself: read it from the box's own text field.
                    shown = box.Text + ": " + string.Join("|", box.GetType()
                        .GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                    box.Close();
                    closer.Stop();
                }
            };
            closer.Start();
            // The form is only constructed, never shown. The argument check has to happen during
            // construction for the timer to see the box.
            using (var form = new activator(new[] { "Unknown" }))
            {
                Assert.Equal(-1, Find<ComboBox>(form, "cbProducts").SelectedIndex);
            }
            closer.Dispose();
            Assert.NotNull(shown);
            Assert.Contains("false param configuration!", shown);
            Assert.StartsWith("Error found: ", shown);
        }

        [Fact]
        public void ActivatingWithoutANumberAsksForOne()
        {
            using (var form = Open("GarreNex"))
            {
                // Text made only of spaces counts as empty. The hidden connect label shows that no
                // connection was attempted.
                Find<TextBox>(form, "tbLicenseNo").Text = "  ";
                Find<Button>(form, "btnActivate").PerformClick();
                Assert.Equal("Please enter license number !! ", Find<Label>(form, "lblStatus").Text);
                Assert.False(Find<Label>(form, "lblConnect").Visible);
            }
        }

        [Fact]
        public void ActivationIsValidatedThenRefusedByTheServer()
        {
            using (var form = Open("GarreNex"))
            {
                Find<TextBox>(form, "tbLicenseNo").Text = " KEY-0001 ";
                Find<Button>(form, "btnActivate").PerformClick();
                var connect = Find<Label>(form, "lblConnect");
                Assert.True(connect.Visible);
                // The result comes in after the click returns. The loop keeps pumping messages so
                // that it can hide the label, and it gives up after ten seconds.
                var until = DateTime.Now.AddSeconds(10);
                while (connect.Visible && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.False(connect.Visible);
                Assert.Equal("Error activating new license, status code: " + LexStatusCodes.LA_E_ACTIVATION_REFUSED,
                    Find<Label>(form, "lblStatus").Text);
                // The key is stored trimmed even though the server refused the activation.
                Assert.Equal("KEY-0001", LexActivator.GetLicenseKey());
            }
        }
    }
}
