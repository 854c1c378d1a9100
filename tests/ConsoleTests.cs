/*
 * Drives Radar.Console as a host does, from a host window on its own UI thread, and reads the
 * results off the RadarForm that Console holds.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Radar.Tests
{
    /// <summary>
    /// All tests share one host window and the single RadarForm that Console keeps across them, so
    /// each test leaves the options on and overlay mode off for the others.
    /// </summary>
    public unsafe class ConsoleTests
    {
        /// <summary>
        /// These flags let reflection reach the private members of Console and RadarForm.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Form host = StartHost();

        static Form StartHost()
        {
            Form form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                form = new Form { Text = "Host", ClientSize = new Size(640, 480) };
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.IsBackground = true;
            thread.Start();
            // Blocks until the host is shown, so its handle exists before any test calls Invoke on
            // it.
            shown.WaitOne();
            return form;
        }

        /// <summary>Runs a step on the host's UI thread, showing the radar first.</summary>
        static T Shown<T>(Func<RadarForm, T> step)
        {
            // Runs on the host's thread, where the radar was created. Display(true) fades an
            // already visible form in again, so each step starts with it shown.
            return (T)host.Invoke((Func<T>)(() =>
            {
                Console.Display(true, Parent);
                return step(Form);
            }));
        }

        static HWND__* Parent => (HWND__*)host.Handle;
        static RadarForm Form => (RadarForm)typeof(Console).GetField("_form", Hidden).GetValue(null);
        static T Field<T>(RadarForm form, string name) => (T)typeof(RadarForm).GetField(name, Hidden).GetValue(form);
        /// <summary>
        /// The status bar is the only control the form adds; panel 0 holds the position and panel 1
        /// the version.
        /// </summary>
        static string Status(RadarForm form, int panel) => ((StatusBar)form.Controls[0]).Panels[panel].Text;
        /// <summary>
        /// Reads the off-screen bitmap, which only normal mode draws into.
        /// </summary>
        static int Pixel(RadarForm form, int x, int y) => Field<Bitmap>(form, "m_bmp").GetPixel(x, y).ToArgb();

        static void MouseDown(RadarForm form, Point point)
        {
            // Raises MouseDown through the protected method, without real input.
            typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
        }

        static void ClickTransparent(RadarForm form)
        {
            form.ContextMenu.MenuItems[5].PerformClick();
        }

        static void ClickOverlayMessage(RadarForm form)
        {
            // Contains includes a rectangle's top-left corner, so this point hits the area.
            MouseDown(form, Field<Rectangle>(form, "m_overlayArea").Location);
        }

        /// <summary>Builds an item vector as a host does: both blocks from libnative's new.</summary>
        static ItemVector* Vector(params int[] xy)
        {
            // Two ints per item: four values give two 8-byte items in 16 bytes.
            RadarItem* items = (RadarItem*)Module.@new((uint)(xy.Length * sizeof(int)));
            for (int i = 0; i < xy.Length / 2; i++)
            {
                items[i].x = xy[2 * i];
                items[i].y = xy[2 * i + 1];
            }
            // The last and end pointers are equal, so the vector is full, as Host.Update builds
            // it.
            byte* vector = (byte*)Module.@new(16u);
            *(int*)(vector + 4) = (int)items;
            *(int*)(vector + 8) = *(int*)(vector + 12) = (int)(items + xy.Length / 2);
            return (ItemVector*)vector;
        }

        /// <summary>
        /// Tidies the item block before deleting the header, in the same order UpdateRadar uses.
        /// </summary>
        static void Free(ItemVector* vector)
        {
            Module.VectorTidy((std.vector*)vector);
            Module.delete(vector);
        }

        [Fact]
        public void InitializeAndTerminateReturnTheRuntimesAnswer()
        {
            Assert.Equal(1, Console.Initialize());
            Assert.Equal(1, Console.Terminate());
        }

        [Fact]
        public void DisplayShowsHidesAndShowsTheSameForm()
        {
            // The version panel needs Load to have run, which the first show does.
            RadarForm first = Shown(form => form);
            Assert.True(Shown(form => form.Visible));
            Assert.Equal("Ver 1.0.0", Shown(form => Status(form, 1)));
            Assert.False((bool)host.Invoke((Func<bool>)(() =>
            {
                Console.Display(false, Parent);
                return Form.Visible;
            })));
            // Hiding keeps the form, so the next show finds the same instance.
            Assert.Same(first, Shown(form => form));
        }

        [Fact]
        public void UpdateDrawsTheItemsOfItsOwnCopy()
        {
            // Centre (100, 100), scale 6: world (40, 200) is at (90, 100), (100, 260) at (100, 110).
            int red = Color.Red.ToArgb();
            // (260 - 200) / 6 = 10 puts the second item at y 110. The caller frees its vector
            // before Draw runs again, so the red pixels can only come from the form's copy.
            Assert.Equal(new object[] { "Pos 100, 200, 0.00°", red, red }, Shown(form =>
            {
                ItemVector* items = Vector(40, 200, 100, 260);
                Console.Update(100, 200, 0f, items);
                Free(items);
                typeof(RadarForm).GetMethod("Draw", Hidden).Invoke(form, null);
                return new object[] { Status(form, 0), Pixel(form, 90, 100), Pixel(form, 100, 110) };
            }));
            // A null vector clears the copy, so the next draw leaves the item's pixel unpainted.
            Assert.NotEqual(red, Shown(form =>
            {
                Console.Update(100, 200, 0f, null);
                return Pixel(form, 90, 100);
            }));
        }

        [Fact]
        public void OverlayFitsTheHostCornerUntilItsMessageIsClicked()
        {
            object[][] states = Shown(form =>
            {
                Rectangle normal = form.Bounds;
                ClickTransparent(form);
                // (0, 0) lies outside the message area at the right, so the click keeps overlay
                // mode.
                MouseDown(form, new Point(0, 0));
                object[] overlay = { form.FormBorderStyle, form.TopMost, form.TransparencyKey, form.Bounds };
                ClickOverlayMessage(form);
                // After overlay mode ends, the bitmap is back to 200 by 200 because the status bar
                // height is subtracted again.
                return new[] {
                    new object[] { FormBorderStyle.None, true, Color.Black, new Rectangle(host.PointToScreen(new Point(640 - 320, 0)), new Size(320, 240)) },
                    overlay,
                    new object[] { FormBorderStyle.FixedToolWindow, false, normal, new Size(200, 200) },
                    new object[] { form.FormBorderStyle, form.TopMost, form.Bounds, Field<Bitmap>(form, "m_bmp").Size } };
            });
            Assert.Equal(states[0], states[1]);
            Assert.Equal(states[2], states[3]);
        }

        [Fact]
        public void WindowPosChangedRefitsOnlyTheOverlay()
        {
            // In normal mode WindowPosChanged must return before touching the bounds.
            Rectangle normal = Shown(form => form.Bounds);
            Shown(form => host.Location = new Point(30, 40));
            Assert.Equal(normal, Shown(form =>
            {
                Console.WindowPosChanged(Parent);
                Rectangle bounds = form.Bounds;
                // Enters overlay mode, which is fitted at once and stays on for the next step.
                ClickTransparent(form);
                return bounds;
            }));
            Shown(form => host.Location = new Point(60, 20));
            Point[] corner = Shown(form =>
            {
                // PointToScreen asks the X server, so the host's move has reached it before
                // WindowPosChanged asks too.
                Point expected = host.PointToScreen(new Point(320, 0));
                Console.WindowPosChanged(Parent);
                Point[] found = { expected, form.Location };
                // Leaves overlay mode so that later tests start in normal mode.
                ClickOverlayMessage(form);
                return found;
            });
            Assert.Equal(corner[0], corner[1]);
        }

        [Fact]
        public void DistanceOptionTogglesTheRings()
        {
            // The ring 50 pixels out passes through (100, 50), away from the view and the player.
            int ring = Color.FromArgb(30, 30, 30).ToArgb();
            Assert.Equal(new object[] { true, true, true, true, ring, false, ring }, Shown(form =>
            {
                // With no items, heading 0 and the player line along +x, nothing but the ring is
                // drawn at (100, 50).
                Console.Update(0, 0, 0f, null);
                // Raises Popup so the check marks are synced from m_options before they are read.
                typeof(ContextMenu).GetMethod("OnPopup", Hidden).Invoke(form.ContextMenu, new object[] { EventArgs.Empty });
                Menu.MenuItemCollection items = form.ContextMenu.MenuItems;
                int on = Pixel(form, 100, 50);
                // The click redraws at once, so the pixel read right after shows whether the ring
                // is gone.
                items[0].PerformClick();
                bool ringStays = Pixel(form, 100, 50) == ring;
                items[0].PerformClick();
                return new object[] { items[0].Checked, items[1].Checked, items[2].Checked, items[3].Checked, on, ringStays, Pixel(form, 100, 50) };
            }));
        }

        [Fact]
        public void CloseIsRefused()
        {
            Assert.Equal(new[] { true, false }, Shown(form =>
            {
                // The closing handler cancels, so the form stays visible and undisposed.
                form.Close();
                return new[] { form.Visible, form.IsDisposed };
            }));
        }

        [Fact]
        public void UpdateWhileHiddenIsDropped()
        {
            Assert.Equal("Pos 1, 2, 3.00°", Shown(form =>
            {
                // Only the update made while the form is visible reaches the status bar.
                Console.Update(1, 2, 3f, null);
                Console.Display(false, Parent);
                Console.Update(4, 5, 6f, null);
                return Status(form, 0);
            }));
        }

        [Fact]
        public void VectorCopyTakesEveryItemAndAnEmptyVectorStaysEmpty()
        {
            ItemVector* source = Vector(1, 2, 3, 4, 5, 6);
            std.vector* copy = (std.vector*)Module.@new(16u);
            Module.VectorConstruct(copy, (std.vector*)source);
            RadarItem* first = (RadarItem*)*(int*)((byte*)copy + 4);
            // The copy owns a separate item block, not the source's pointer.
            Assert.NotEqual((int)first, *(int*)((byte*)source + 4));
            // The last two values are the size and the capacity, each 3 items.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 3, 3 }, new[] { first[0].x, first[0].y, first[1].x, first[1].y, first[2].x, first[2].y,
                (int)((RadarItem*)*(int*)((byte*)copy + 8) - first), (int)((RadarItem*)*(int*)((byte*)copy + 12) - first) });
            Free(source);
            // Tidy releases the copy's items but keeps the header, which the next construction
            // reuses.
            Module.VectorTidy(copy);

            ItemVector* empty = Vector();
            Module.VectorConstruct(copy, (std.vector*)empty);
            // Copying an empty vector leaves all three pointers zero.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((byte*)copy + 4), *(int*)((byte*)copy + 8), *(int*)((byte*)copy + 12) });
            Free(empty);
            // With no item block to tidy, only the header is freed.
            Module.delete(copy);
        }
    }
}
