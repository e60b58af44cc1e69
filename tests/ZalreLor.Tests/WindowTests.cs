/*
 * Wraps a shown frmMain so tests can find its controls by name anywhere in the control tree and
 * click Send, getting back the status lines. The tests check the window's title, icon, path boxes
 * and buttons. They also check that chkToStore switches lblStore between "Store" and "Location".
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// One window at a time, and no other test writing to the console while one captures it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalreLor.Tests
{
    /// <summary>
    /// frmMain as the program builds it, worked through its controls found by name.
    /// </summary>
    class Window : IDisposable
    {
        public readonly frmMain Form = new frmMain();

        public Window()
        {
            // Showing the form makes its controls visible, which PerformClick needs before it
            // raises Click.
            Form.Show();
        }

        public T Get<T>(string name) where T : Control
        {
            // Nested controls are searched too; Single throws when the name matches no control or
            // several, and the cast throws on a control of another type.
            return (T)Form.Controls.Find(name, true).Single();
        }

        public void Set(string name, string text)
        {
            Get<TextBox>(name).Text = text;
        }

        // Clicks Send and reads the status list.
        public string[] Send()
        {
            Get<Button>("btnSend").PerformClick();
            // The status list is read only after PerformClick returns, and each entry is cast to
            // string.
            return Get<ListBox>("lstStatus").Items.Cast<string>().ToArray();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    public class WindowTests
    {
        [Fact]
        public void WindowOpensWithItsFieldsAndButtons()
        {
            using (Window window = new Window())
            {
                Assert.Equal("Zalnolor Upload Utility", window.Form.Text);
                Assert.NotNull(window.Form.Icon);
                foreach (string box in new[] { "txtCustPath", "txtStorePath", "txtPrepaidPath", "txtCollectPath", "txtEmailPath", "txtTrailerPath", "txtMessagePath", "txtFrom", "txtSubject", "txtStore" })
                    Assert.True(window.Get<TextBox>(box).Visible, box);
                foreach (string button in new[] { "btnCust", "btnStorePath", "btnPrepaidPath", "btnCollectPath", "btnEmailPath", "btnTrailerPath", "btnMessagePath" })
                    Assert.Equal("...", window.Get<Button>(button).Text);
                Assert.True(window.Get<Button>("btnSend").Enabled);
            }
        }

        [Fact]
        public void ToStoreSwitchesTheCodeLabel()
        {
            using (Window window = new Window())
            {
                CheckBox toStore = window.Get<CheckBox>("chkToStore");
                toStore.Checked = true;
                Assert.Equal("Store", window.Get<Label>("lblStore").Text);
                toStore.Checked = false;
                Assert.Equal("Location", window.Get<Label>("lblStore").Text);
            }
        }
    }
}
