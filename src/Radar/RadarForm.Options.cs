/*
 * The rest of RadarForm: its construction, its controls, the option menu and the drawing of the
 * radar, and the fitting of the overlay into the host window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Radar
{
#region RadarForm
    internal partial class RadarForm
    {
        /// <summary>
        /// Only stores the host handle; SetOverlayMode reads it later. m_options comes after
        /// InitializeComponent, which is early enough because the Load handler, the first to draw,
        /// runs only when the form is shown.
        /// </summary>
        public unsafe RadarForm(HWND__* hParent)
        {
            InitializeComponent();
            CreateGdiObjects();
            m_hParent = hParent;
            m_options = new Options();
        }

        /// <summary>
        /// The client height adds the status bar so that InitRadar, which subtracts it, gets a 200
        /// by 200 bitmap. Transparent is menu item 5, and the four option items share
        /// menuOption_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusPanelPosition = new System.Windows.Forms.StatusBarPanel();
            this.statusPanelVersion = new System.Windows.Forms.StatusBarPanel();
            this.optionsMenu = new System.Windows.Forms.ContextMenu();
            this.menuDistance = new System.Windows.Forms.MenuItem("Distance", new EventHandler(this.menuOption_Click));
            this.menuView = new System.Windows.Forms.MenuItem("View", new EventHandler(this.menuOption_Click));
            this.menuShadow = new System.Windows.Forms.MenuItem("Shadow", new EventHandler(this.menuOption_Click));
            this.menuPlayer = new System.Windows.Forms.MenuItem("Player", new EventHandler(this.menuOption_Click));
            this.menuSeparator = new System.Windows.Forms.MenuItem("-");
            this.menuTransparent = new System.Windows.Forms.MenuItem("Transparent", new EventHandler(this.menuTransparent_Click));

            this.statusPanelPosition.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusPanelVersion.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] { this.statusPanelPosition, this.statusPanelVersion });
            this.statusBar.ShowPanels = true;
            // Under Mono the status bar would take the form's black BackColor, and its text with it.
            this.statusBar.BackColor = System.Drawing.SystemColors.Control;
            this.optionsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuDistance, this.menuView, this.menuShadow, this.menuPlayer, this.menuSeparator, this.menuTransparent });
            this.optionsMenu.Popup += new EventHandler(this.optionsMenu_Popup);

            this.ClientSize = new System.Drawing.Size(200, 200 + this.statusBar.Height);
            this.Controls.Add(this.statusBar);
            this.ContextMenu = this.optionsMenu;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Text = "Radar";
            this.Load += new EventHandler(this.RadarForm_Load);
            this.Resize += new EventHandler(this.RadarForm_Resize);
            this.MouseDown += new MouseEventHandler(this.RadarForm_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.RadarForm_Closing);
        }

        /// <summary>
        /// Runs on each Popup, so the check marks follow m_options whenever the menu opens.
        /// </summary>
        private void UpdateOptionMenu()
        {
            menuDistance.Checked = m_options.Distance;
            menuView.Checked = m_options.View;
            menuShadow.Checked = m_options.Shadow;
            menuPlayer.Checked = m_options.Player;
        }

        private void menuOption_Click(object sender, EventArgs e)
        {
            // Any sender other than the first three items toggles Player; only the four option
            // items are wired here.
            if (sender == menuDistance)
                m_options.Distance = !m_options.Distance;
            else if (sender == menuView)
                m_options.View = !m_options.View;
            else if (sender == menuShadow)
                m_options.Shadow = !m_options.Shadow;
            else
                m_options.Player = !m_options.Player;
            Draw();
        }

        /// <summary>
        /// Draws over the m_bmp area with the player in the middle. Angles are degrees clockwise
        /// from the +x axis, as GDI+ has them with y growing downwards. In overlay mode the
        /// background is the transparency key, which erases the last frame.
        /// </summary>
        private unsafe void DrawList(Graphics g)
        {
            int cx = m_bmp.Width / 2;
            int cy = m_bmp.Height / 2;
            // A 200 by 200 bitmap gives centre (100, 100) and radius 200, past the corners at
            // about 141 pixels, so the rings at 50, 100 and 150 and the view pie reach every edge.
            int radius = Math.Max(m_bmp.Width, m_bmp.Height);

            if (m_overlay)
                g.Clear(Const.TransparentColor);
            else
                g.FillRectangle(m_brushBack, 0, 0, m_bmp.Width, m_bmp.Height);

            if (m_options.Distance)
                for (int r = 50; r < radius; r += 50)
                    g.DrawEllipse(m_penDistance, cx - r, cy - r, 2 * r, 2 * r);

            // The pie starts half the field of view before the heading, so an angle of 0 covers
            // -30 to 30 degrees.
            if (m_options.View)
                g.FillPie(m_brushView, cx - radius, cy - radius, 2 * radius, 2 * radius,
                    m_angle - Const.FieldOfView / 2f, Const.FieldOfView);

            if (m_items != null)
            {
                // The first pointer sits at offset 4 and the last at offset 8, and the loop visits
                // the items between them.
                RadarItem* last = (RadarItem*)*(int*)((byte*)m_items + 8);
                for (RadarItem* item = (RadarItem*)*(int*)((byte*)m_items + 4); item < last; item++)
                {
                    // World x 40 with m_x 100 and centre 100 gives 100 + (-60 / 6) - 5 = 85, so
                    // the 10-pixel dot spans 85 to 95 and is centred on 90.
                    int x = cx + (item->x - m_x) / Const.Scale - Const.MonsterSize / 2;
                    int y = cy + (item->y - m_y) / Const.Scale - Const.MonsterSize / 2;
                    // The shadow is drawn first, 2 pixels down and right, so the red dot covers
                    // most of it.
                    if (m_options.Shadow)
                        g.FillEllipse(Brushes.Black, x + Const.ShadowSize, y + Const.ShadowSize, Const.MonsterSize, Const.MonsterSize);
                    g.FillEllipse(Brushes.Red, x, y, Const.MonsterSize, Const.MonsterSize);
                }
            }

            g.FillEllipse(Brushes.Khaki, cx - Const.CenterSize / 2, cy - Const.CenterSize / 2, Const.CenterSize, Const.CenterSize);

            if (m_options.Player)
            {
                double a = m_angle * Math.PI / 180;
                g.DrawLine(m_penPlayer, cx, cy,
                    cx + (float)(Const.PlayerSize * Math.Cos(a)), cy + (float)(Const.PlayerSize * Math.Sin(a)));
            }

            if (m_overlay)
                using (SolidBrush brush = new SolidBrush(Const.OverlayMessageColor))
                    g.DrawString(Const.OverlayMessage, m_overlayFont, brush, m_overlayArea.X, m_overlayArea.Y);
        }

        /// <summary>
        /// In overlay mode, fits the form into the top-right corner of the host window's client
        /// area, at most Const.OverlayMaxWidth by Const.OverlayMaxHeight.
        /// </summary>
        public unsafe void WindowPosChanged(HWND__* hParent)
        {
            if (!m_overlay)
                return;

            tagRECT rect;
            Module.GetClientRect(hParent, &rect);
            // A 640 by 480 client area gives 320 by 240, with the left edge at right - 320 before
            // the conversion to screen coordinates.
            int width = Math.Min(rect.right - rect.left, Const.OverlayMaxWidth);
            int height = Math.Min(rect.bottom - rect.top, Const.OverlayMaxHeight);

            tagPOINT point;
            point.x = rect.right - width;
            point.y = rect.top;
            Module.ClientToScreen(hParent, &point);
            // A size change raises Resize, whose handler rebuilds the bitmap and the hit area at
            // the new size.
            SetBounds(point.x, point.y, width, height);
        }
    }
#endregion

    /// <summary>
    /// The radar's options, one for each option item of the menu, all on at first.
    /// </summary>
    internal class Options
    {
        public bool Distance = true;
        public bool View = true;
        public bool Shadow = true;
        public bool Player = true;
    }
}
