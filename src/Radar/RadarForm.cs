/*
 * Shows a radar in a window that the host drives through the static Console class. Display creates
 * the single RadarForm on the first show, then fades it or toggles it. Update passes a position,
 * an angle and an item vector, and the form keeps its own copy of that vector. In normal mode each
 * update is drawn into an off-screen bitmap, which OnPaint copies to the screen. In overlay mode
 * the form becomes borderless, top-most and colour-keyed, and draws straight onto its window
 * handle. Closing is always cancelled, so the form lives on and is only hidden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

namespace Radar
{
#region RadarForm
    internal partial class RadarForm : System.Windows.Forms.Form
    {
        //Window
        private System.Drawing.Bitmap m_bmp;

        //Radar
        private int m_x;
        private int m_y;
        private float m_angle;
        /// <summary>
        /// Copy of the last item vector passed to UpdateRadar that this form owns. It stays null
        /// until a non-null items argument arrives, and it is freed and replaced on every update.
        /// </summary>
        private unsafe ItemVector* m_items;

        //Option
        Options m_options;

        //GDI
        private Pen m_penPlayer;
        private Pen m_penDistance;
        private AdjustableArrowCap m_cap;
        private LinearGradientBrush m_brushBack;
        private SolidBrush m_brushView;

        //Overlay
        private bool m_overlay;
        /// <summary>
        /// Host window handle that SetOverlayMode passes to WindowPosChanged when overlay mode
        /// starts.
        /// </summary>
        private unsafe HWND__* m_hParent;
        /// <summary>
        /// Window bounds saved on entering overlay mode and restored on leaving it.
        /// </summary>
        private Rectangle m_orgBounds;
        private Font m_overlayFont;
        /// <summary>
        /// Hit area in the top-right corner, 5 pixels in from the right and top edges and sized to
        /// the measured overlay message. A click inside it leaves overlay mode.
        /// </summary>
        private Rectangle m_overlayArea;

        //Controls
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.ContextMenu optionsMenu;
        private System.Windows.Forms.MenuItem menuDistance;
        private System.Windows.Forms.MenuItem menuView;
        private System.Windows.Forms.MenuItem menuShadow;
        private System.Windows.Forms.MenuItem menuPlayer;
        private System.Windows.Forms.StatusBarPanel statusPanelPosition;
        private System.Windows.Forms.StatusBarPanel statusPanelVersion;
        private System.Windows.Forms.MenuItem menuSeparator;
        private System.Windows.Forms.MenuItem menuTransparent;
        private System.ComponentModel.Container components;
     
        /// <summary>
        /// Overlay mode shows and hides at once, because FadeWindow would drive Opacity from 0 up
        /// to 1 and overwrite the overlay's fixed Const.Opacity. Normal mode fades.
        /// </summary>
        public void Display(bool visible)
        {
            if (m_overlay)
            {
                if (visible)
                    Show();
                else
                    Hide();
            }
            else
                FadeWindow(visible);
        }

        /// <summary>
        /// The form never frees the caller's items. It frees only its own previous copy, then
        /// builds a new one, so a null items clears the list. Draw and UpdateStatus then run with
        /// the new values.
        /// </summary>
        public unsafe void UpdateRadar(int x, int y, float angle, ItemVector* items)
        {
            m_x = x;
            m_y = y;
            m_angle = angle;

            if (m_items != null)
            {
                // VectorTidy releases the block that the vector points to before delete frees the
                // 16-byte vector object itself. Reversing the order would read freed memory.
                Module.VectorTidy((std.vector*)m_items);
                Module.delete(m_items);
                m_items = null;
            }


            if (items != null)
            {
                // A 16-byte block is allocated, and VectorConstruct fills it from items only when
                // the allocation returned non-null.
                ItemVector* copy = (ItemVector*)Module.@new(16u);
                bool constructed = false;
                try
                {
                    if (copy != null)
                        Module.VectorConstruct((std.vector*)copy, (std.vector*)items);
                    constructed = true;
                }
                finally
                {
                    // If VectorConstruct throws, constructed stays false and the block is freed here.
                    // m_items was already set to null above, so no freed pointer is kept.
                    if (!constructed)
                        Module.delete(copy);
                }
                m_items = copy;
            }

            Draw();
            UpdateStatus();
        }

        /// <summary>
        /// Builds the player pen, a 4-pixel khaki line ending in a filled arrow cap 3 wide and 5
        /// high, plus a dark grey distance pen, a white view brush with alpha 30 and the bold
        /// overlay font.
        /// </summary>
        private void CreateGdiObjects()
        {
            m_penPlayer = new Pen(Color.Khaki, 4);
            m_cap = new AdjustableArrowCap(3, 5, true);
            m_penPlayer.CustomEndCap = m_cap;

            m_penDistance = new Pen(Color.FromArgb(30, 30, 30));

            m_brushView = new SolidBrush(Color.FromArgb(30, 255, 255, 255));

            m_overlayFont = new Font("arial", 8, FontStyle.Bold);
        }
        private void UpdateStatus()
        {
            // The "F" format uses the culture's default decimal places, so for example x=100,
            // y=200, angle=12.5 shows "Pos 100, 200, 12.50°" under a two-digit culture.
            statusBar.Panels[0].Text = String.Format("Pos {0}, {1}, {2}°", m_x.ToString(), m_y.ToString(), m_angle.ToString("F"));
        }
        /// <summary>
        /// Rebuilds the bitmap, the background brush and the overlay hit area at the current client
        /// size. The height excludes the status bar outside overlay mode, so overlay mode gets
        /// the full area. A zero width or height, for example when minimized, keeps the previous
        /// bitmap.
        /// The bitmap and brush that it replaces are released.
        /// </summary>
        private void InitRadar()
        {
            int cx, cy;

            cx = this.ClientRectangle.Width;
            cy = this.ClientRectangle.Height - (m_overlay ? 0 : statusBar.Height);

            if (cx > 0 && cy > 0)
            {
                if (m_bmp != null) m_bmp.Dispose();
                m_bmp = new System.Drawing.Bitmap(cx, cy);

                Rectangle brushRect = new Rectangle(0, 0, cx, cy);

                if (m_brushBack != null) m_brushBack.Dispose();
                m_brushBack = new LinearGradientBrush(brushRect,
                    Const.GradientStartColor, Const.GradientEndColor,
                    Const.GradientAngle);

                //Image -> Graphics
                Graphics g = Graphics.FromImage(m_bmp);

                //measure the text
                SizeF size = g.MeasureString(Const.OverlayMessage, m_overlayFont);

                //define drawing area

                Size sz = size.ToSize();

                // For example, a 300-pixel-wide bitmap and a 60x13 message give a rectangle at
                // (235, 5) that is 60 by 13.
                m_overlayArea = new Rectangle(
                    m_bmp.Width + (-5 - sz.Width), 5, sz.Width, sz.Height);

                g.Dispose();
            }
        }
        /// <summary>
        /// The overlay path draws directly on the window, so nothing persists and OnPaint skips it.
        /// The normal path draws into m_bmp and then calls Invalidate so that OnPaint copies the
        /// bitmap.
        /// </summary>
        private void Draw()
        {
            if (m_overlay)
            {
                //HDC --> Graphics
                System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(this.Handle);

                //draw list
                DrawList(g);

                g.Dispose();
            }
            else
            {
                //Image => Graphics
                Graphics g = Graphics.FromImage(m_bmp);

                //draw list
                DrawList(g);

                g.Dispose();
                Invalidate();
            }
        }
        /// <summary>
        /// Menu check state and m_overlay are kept equal here, and menuTransparent_Click relies on
        /// that.
        /// </summary>
        private unsafe void SetOverlayMode(bool overlay)
        {
            m_overlay = overlay;
            menuTransparent.Checked = m_overlay;

            if (overlay)
            {
                //save the initial size of the bounds
                m_orgBounds = Bounds;

                statusBar.Hide();
                FormBorderStyle = FormBorderStyle.None;
                // Matches the BackColor set in Load, so the background pixels become see-through.
                TransparencyKey = Const.TransparentColor;
                Opacity = Const.Opacity;
                TopMost = true;

                WindowPosChanged(m_hParent);
                Draw();
            }
            else
            {
                // The form is hidden first, so the style change and the restored bounds take
                // effect out of view before the fade-in.
                Hide();
                TopMost = false;
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                statusBar.Show();

                TransparencyKey = Color.Empty;
                SetBounds(m_orgBounds.Left, m_orgBounds.Top, m_orgBounds.Width, m_orgBounds.Height);

                FadeWindow(true);
            }
        }
        /// <summary>
        /// Opacity moves in steps of 0.2 every 30 ms, about five steps or 150 ms. Form.Opacity
        /// clamps to the range 0 to 1, which lets the loops end. DoEvents keeps messages flowing
        /// while this loop blocks the UI thread.
        /// </summary>
        private void FadeWindow(bool visible)
        {
            if (visible)
            {
                Opacity = 0.0;
                Show();
                if (Opacity < 1)
                {
                    do
                    {
                        Thread.Sleep(30);
                        Application.DoEvents();
                        Opacity += 0.2;
                        Refresh();
                    } while (Opacity < 1);
                }
            }
            else
            {
                if (Opacity > 0)
                {
                    do
                    {
                        Thread.Sleep(30);
                        Application.DoEvents();
                        Opacity -= 0.2;
                        Refresh();
                    } while (Opacity > 0);
                }
                Hide();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!m_overlay)
                e.Graphics.DrawImage(m_bmp, 0, 0);
        }
        /// <summary>
        /// Left empty so the background is never erased before the bitmap is drawn, which avoids
        /// flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
        private void RadarForm_Load(object sender, EventArgs e)
        {
            //set the status bar version
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Produces text such as "Ver 1.2.3" from the assembly's major, minor and build
            // numbers.
            statusPanelVersion.Text = String.Format("Ver {0}.{1}.{2}",
                version.Major.ToString(), version.Minor.ToString(), version.Build.ToString());

            this.BackColor = Const.TransparentColor;

            // InitRadar must run before Draw, because Draw writes into m_bmp.
            InitRadar();
            Draw();
            UpdateStatus();
        }

        private void optionsMenu_Popup(object sender, EventArgs e)
        {
            UpdateOptionMenu();
        }
        private void menuTransparent_Click(object sender, EventArgs e)
        {
            // Checked mirrors m_overlay, so each click switches the mode.
            SetOverlayMode(!menuTransparent.Checked);
        }
        private void RadarForm_Resize(object sender, EventArgs e)
        {
            InitRadar();
            Draw();
        }
        private void RadarForm_MouseDown(object sender, MouseEventArgs e)
        {
            //exit overlay mode
            if (m_overlay && m_overlayArea.Contains(e.X, e.Y))
                SetOverlayMode(false);
        }
        private void RadarForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request is refused, and the form is hidden only through Display(false).
            e.Cancel = true;
        }

        /// <summary>
        /// Drawing constants. Opacity is the fixed overlay opacity, and TransparentColor serves as
        /// both the back colour and the transparency key.
        /// </summary>
        private struct Const
        {
            public const int Scale = 6;
            public const int MonsterSize = 10;
            public const int CenterSize = 6;
            public const int ShadowSize = 2;
            public const int PlayerSize = 30;
            public const int FieldOfView = 60;
            public static System.Drawing.Color GradientStartColor = Color.DimGray;
            public static System.Drawing.Color GradientEndColor = Color.Black;
            public static float GradientAngle = 45f;
            public static float Opacity = 0.7f;
            public static System.Drawing.Color TransparentColor = Color.Black;
            public static System.Drawing.Color OverlayMessageColor = Color.Khaki;
            public static string OverlayMessage = "Overlay Off";
            public static int OverlayMaxWidth = 320;
            public static int OverlayMaxHeight = 240;
        }
    }
#endregion

#region core
    /// <summary>
    /// Static entry point for the host, holding at most one RadarForm.
    /// </summary>
    public class Console
    {
        static RadarForm _form = null;

        public static unsafe void Display(bool visible, HWND__* hParent)
        {
            if (visible)
            {
                // hParent is used only when the form is first created, and later calls ignore it.
                if (_form == null) _form = new RadarForm(hParent);
                _form.Display(true);
            }
            else if (_form != null) _form.Display(false);
        }

        public static unsafe void Update(int x, int y, float angle, ItemVector* items)
        {
            // Updates are dropped while the form is hidden or not yet created, so no item copy is
            // made then.
            if (_form != null && _form.Visible) _form.UpdateRadar(x, y, angle, items);
        }
        public static unsafe void WindowPosChanged(HWND__* hParent)
        {
            if (_form != null) _form.WindowPosChanged(hParent);
        }

        public static int Initialize()
        {
            try
            {
                // Any exception is written to debug output and reported as 0.
                return Module.__crt_dll_initialize();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return 0;
            }
        }
        public static int Terminate()
        {
            try
            {
                return Module.__crt_dll_terminate();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return 0;
            }
        }
    }
#endregion
}
