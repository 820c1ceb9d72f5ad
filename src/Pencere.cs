/*
 * A borderless installer and uninstaller window that draws every control itself in OnPaint and
 * hit-tests mouse input against rectangles that the same paint pass recomputes. The phase field
 * asama selects what is shown and clickable: the options form, progress, done, or error. Baslat
 * validates the folder on the UI thread, then runs Islem.Kur or Islem.Kaldir on a background
 * thread with Durum as the progress callback. Durum and the thread only set fields and post
 * repaints back through BeginInvoke. The constructor flag picks uninstall or install mode for the
 * whole lifetime of the window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AlchemyKurulum
{
    // Tek pencere: önce seçenekler, sonra ilerleme.
    internal class Pencere : Form
    {
        private readonly bool kaldirma;
        /// <summary>
        /// Uses the folder Islem reports as already installed, but falls back to the default when
        /// it is null, empty or contains a space. For example, a reported path containing a space
        /// yields Sabit.VarsayilanKlasor.
        /// </summary>
        private static string BaslangicKlasoru()
        {
            string k = Islem.KuruluKlasor();
            if (string.IsNullOrEmpty(k) || k.IndexOf(' ') >= 0) k = Sabit.VarsayilanKlasor;
            return k;
        }
        private string klasor = BaslangicKlasoru();
        /// <summary>
        /// secAyarlar starts false and is only toggled in uninstall mode, through the first option
        /// row.
        /// </summary>
        private bool secMasaustu = true, secBaslat = true, secCalistir = true, secAyarlar;
        private int asama;            // 0 seçenek, 1 ilerleme, 2 bitti, 3 hata
        private string durum = "";
        private double ilerleme = -1; // -1 ilerleme çubuğu çizilmez
        /// <summary>
        /// The same index also drives hover colouring in OnPaint.
        /// </summary>
        private int fare = -1;        // -1 yok, 0 kapat, 1 klasör, 2-4 seçenekler, 5 düğme
        private Image arkaplan, logo;
        private Font fBaslik, fAlt, fKucuk, fDugme, fLogo;
        private Rectangle rKapat, rDugme, rKlasor, rSec1, rSec2, rSec3;
        /// <summary>
        /// Holds the client point where a left-button drag began; Point.Empty means no drag is in
        /// progress.
        /// </summary>
        private Point surukle;

        public Pencere(bool kaldirma)
        {
            this.kaldirma = kaldirma;
            this.Text = kaldirma ? "Alchemy Launcher Kaldır" : "Alchemy Launcher Kurulum";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(680, 400);
            DoubleBuffered = true;
            BackColor = Sabit.Lacivert;
            // A failed icon extraction is ignored, and the form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            string aile = YaziVar("Bahnschrift") ? "Bahnschrift" : "Segoe UI";
            fBaslik = new Font(aile, 19, FontStyle.Bold);
            fAlt = new Font(aile, 10);
            fKucuk = new Font(aile, 9);
            fDugme = new Font(aile, 15, FontStyle.Bold);
            fLogo = new Font(aile, 13);

            Assembly asm = Assembly.GetExecutingAssembly();
            // The decoded image is copied into a new Bitmap because an Image made by FromStream
            // needs its stream to stay open. The stream is disposed right after this statement.
            using (Stream s = asm.GetManifestResourceStream("alchemy_256.png"))
                if (s != null) logo = new Bitmap(Image.FromStream(s));
            // Only the background load is guarded, so a bad background image leaves arkaplan null
            // and the image is simply not drawn.
            try
            {
                using (Stream s = asm.GetManifestResourceStream("kurulum_arkaplan.jpg"))
                    if (s != null) arkaplan = new Bitmap(Image.FromStream(s));
            }
            catch { }
        }

        /// <summary>
        /// Does a linear, case-sensitive scan of the installed font family names.
        /// </summary>
        private static bool YaziVar(string ad)
        {
            using (System.Drawing.Text.InstalledFontCollection c = new System.Drawing.Text.InstalledFontCollection())
                foreach (FontFamily f in c.Families) if (f.Name == ad) return true;
            return false;
        }

        /// <summary>
        /// Called from the worker thread as the progress callback, so it only stores values and
        /// posts Invalidate to the UI thread. If the window handle is gone, the exception from
        /// BeginInvoke is swallowed.
        /// </summary>
        private void Durum(string metin, double oran)
        {
            durum = metin;
            ilerleme = oran;
            try { BeginInvoke((MethodInvoker)Invalidate); } catch { }
        }

        /// <summary>
        /// Cuts the top-left and bottom-right corners diagonally by k, because each AddLine joins
        /// the previous end point to the next start point. With r at (0,0,220,58) and k 14, the
        /// path goes (14,0)→(220,0)→(220,44), then diagonally to (206,58)→(0,58)→(0,14). It closes
        /// back to (14,0).
        /// </summary>
        private static GraphicsPath Kose(Rectangle r, int k)
        {
            GraphicsPath yol = new GraphicsPath();
            yol.AddLine(r.X + k, r.Y, r.Right, r.Y);
            yol.AddLine(r.Right, r.Y, r.Right, r.Bottom - k);
            yol.AddLine(r.Right - k, r.Bottom, r.X, r.Bottom);
            yol.AddLine(r.X, r.Bottom, r.X, r.Y + k);
            yol.CloseFigure();
            return yol;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            int w = ClientSize.Width, h = ClientSize.Height;

            // Arka plan: görsel sağa kaydırılmış, soldan karartmalı
            if (arkaplan != null)
            {
                // Takes the larger scale factor so the image covers both dimensions. For a
                // 1920x1080 image in 680x400, the factor is about 0.370, giving 711x400.
                float oran = Math.Max((float)w / arkaplan.Width, (float)h / arkaplan.Height);
                int gw = (int)(arkaplan.Width * oran), gh = (int)(arkaplan.Height * oran);
                // Right-aligns the scaled image, then pushes it right by 170 source pixels at the
                // same scale. In the 1920x1080 example, x is -31 + 62 = 31, so the left strip
                // shows the form's BackColor beneath the gradient.
                g.DrawImage(arkaplan, (w - gw) + (int)(170f * oran), (h - gh) / 2, gw, gh);
            }
            // InterpolationColors overrides the constructor's two colours. The horizontal blend
            // goes from nearly opaque at the left to almost clear at the right, keeping the
            // left-side text readable over the image.
            using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(0, 0, w, h), Sabit.Koyu, Color.Transparent, 0f))
            {
                ColorBlend cb = new ColorBlend();
                cb.Colors = new Color[]
                {
                    Color.FromArgb(252, Sabit.Koyu), Color.FromArgb(240, Sabit.Koyu),
                    Color.FromArgb(60, Sabit.Koyu), Color.FromArgb(20, Sabit.Koyu)
                };
                cb.Positions = new float[] { 0f, 0.55f, 0.85f, 1f };
                b.InterpolationColors = cb;
                g.FillRectangle(b, 0, 0, w, h);
            }

            // Logo ve marka
            if (logo != null) g.DrawImage(logo, 32, 30, 56, 56);
            Rectangle markaKutu = new Rectangle(104, 34, 150, 30);
            using (Pen p = new Pen(Sabit.Yazi, 1.6f)) g.DrawRectangle(p, markaKutu);
            TextRenderer.DrawText(g, "A L C H E M Y", fLogo, markaKutu, Sabit.Yazi,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(g, "LAUNCHER  ·  v1.9", fKucuk, new Point(104, 70), Sabit.Kirmizi);

            // Kapat düğmesi
            rKapat = new Rectangle(w - 50, 14, 36, 28);
            if (fare == 0)
                using (SolidBrush fb = new SolidBrush(Sabit.Kirmizi)) g.FillRectangle(fb, rKapat);
            using (Pen x = new Pen(Sabit.Yazi, 1.6f))
            {
                g.DrawLine(x, rKapat.X + 12, rKapat.Y + 8, rKapat.Right - 12, rKapat.Bottom - 8);
                g.DrawLine(x, rKapat.Right - 12, rKapat.Y + 8, rKapat.X + 12, rKapat.Bottom - 8);
            }

            // Başlık
            string baslik = kaldirma ? "LAUNCHER'I KALDIR" : "KURULUM";
            if (asama == 2) baslik = kaldirma ? "KALDIRILDI" : "KURULUM TAMAM";
            if (asama == 3) baslik = "BİR SORUN OLDU";
            TextRenderer.DrawText(g, baslik, fBaslik, new Point(30, 118), Sabit.Yazi);
            using (SolidBrush kb = new SolidBrush(Sabit.Kirmizi)) g.FillRectangle(kb, 33, 156, 40, 3);

            int y = 176;
            // All option hit areas are cleared on each paint, so rows not drawn in this phase can
            // never be hovered or clicked; Rectangle.Empty contains no point.
            rKlasor = rSec1 = rSec2 = rSec3 = Rectangle.Empty;
            if (asama == 0 && !kaldirma)
            {
                TextRenderer.DrawText(g, "İSTEMCİ + LAUNCHER KLASÖRÜ", fKucuk, new Point(32, y), Sabit.Soluk);
                Rectangle kutu = new Rectangle(32, y + 20, 360, 32);
                using (SolidBrush kb = new SolidBrush(Color.FromArgb(220, Sabit.Kart))) g.FillRectangle(kb, kutu);
                // Leaves 90 px on the right for the "Değiştir" link. PathEllipsis shortens a long
                // path in the middle instead of cutting its end.
                TextRenderer.DrawText(g, klasor, fKucuk, new Rectangle(kutu.X + 10, kutu.Y, kutu.Width - 90, kutu.Height),
                    Sabit.Yazi, TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter);
                rKlasor = new Rectangle(kutu.Right - 78, kutu.Y, 78, kutu.Height);
                TextRenderer.DrawText(g, "Değiştir", fKucuk, rKlasor, fare == 1 ? Sabit.Kirmizi : Sabit.Soluk,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                y += 70;
                rSec1 = Secenek(g, y, "Masaüstüne kısayol koy", secMasaustu, fare == 2);
                y += 30;
                rSec2 = Secenek(g, y, "Başlat menüsüne ekle", secBaslat, fare == 3);
                y += 30;
                rSec3 = Secenek(g, y, "Kurulum bitince launcher'ı aç", secCalistir, fare == 4);
            }
            else if (asama == 0 && kaldirma)
            {
                TextRenderer.DrawText(g, "Alchemy Launcher ve kısayolları kaldırılacak.\nCS 1.6 istemcisi ve oyun dosyaları klasörde kalacak.",
                    fAlt, new Rectangle(32, y, 400, 60), Sabit.Soluk, TextFormatFlags.WordBreak);
                y += 70;
                rSec1 = Secenek(g, y, "Ayarlarımı da sil (oyuncu adı, son sunucu)", secAyarlar, fare == 2);
            }
            else
            {
                // ilerleme / bitti / hata
                TextRenderer.DrawText(g, durum, fAlt, new Rectangle(32, y, 420, 60),
                    asama == 3 ? Sabit.Kirmizi : Sabit.Soluk, TextFormatFlags.WordBreak);
                // Math.Min caps the fill at the full width. For example, 0.5 fills 180 of 360 px,
                // and any value above 1 fills all of it.
                if (ilerleme >= 0)
                {
                    Rectangle cubuk = new Rectangle(32, y + 66, 360, 4);
                    using (SolidBrush kb = new SolidBrush(Color.FromArgb(42, 53, 64))) g.FillRectangle(kb, cubuk);
                    using (SolidBrush kb = new SolidBrush(Sabit.Kirmizi))
                        g.FillRectangle(kb, cubuk.X, cubuk.Y, (int)(cubuk.Width * Math.Min(1, ilerleme)), cubuk.Height);
                }
            }

            // Alt düğme
            string dugme = asama == 0 ? (kaldirma ? "KALDIR" : "KUR") :
                asama == 1 ? "..." :
                asama == 2 && !kaldirma && !secCalistir ? "BAŞLAT" :
                "KAPAT";
            if (asama == 2 && !kaldirma && secCalistir) dugme = "KAPAT";
            rDugme = new Rectangle(w - 252, h - 92, 220, 58);
            // While working, the button turns grey, and OnMouseMove never gives it hover index 5.
            Color db = asama == 1 ? Color.FromArgb(70, 80, 90) : (fare == 5 ? Color.FromArgb(255, 95, 108) : Sabit.Kirmizi);
            using (SolidBrush kb = new SolidBrush(db))
            using (GraphicsPath yol = Kose(rDugme, 14)) g.FillPath(kb, yol);
            TextRenderer.DrawText(g, dugme, fDugme, rDugme, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            TextRenderer.DrawText(g, "CS 1.6 istemcisi kurulurken indirilir · istemci yolu boşluksuz olmalı", fKucuk,
                new Point(32, h - 40), Color.FromArgb(110, Sabit.Soluk));
        }

        /// <summary>
        /// Draws one checkbox row and returns a hit area wider and taller than the box (x 28 to
        /// 408, y−2 to y+24), so clicking the label toggles the option too.
        /// </summary>
        private Rectangle Secenek(Graphics g, int y, string yazi, bool acik, bool odak)
        {
            Rectangle kutu = new Rectangle(32, y + 2, 16, 16);
            using (Pen p = new Pen(odak ? Sabit.Kirmizi : Sabit.Soluk, 1.5f)) g.DrawRectangle(p, kutu);
            if (acik)
                using (Pen p = new Pen(Sabit.Kirmizi, 2.4f))
                    g.DrawLines(p, new Point[] { new Point(kutu.X + 3, kutu.Y + 8), new Point(kutu.X + 7, kutu.Y + 12),
                        new Point(kutu.X + 13, kutu.Y + 4) });
            TextRenderer.DrawText(g, yazi, fAlt, new Point(58, y), odak ? Sabit.Yazi : Color.FromArgb(210, Sabit.Yazi));
            return new Rectangle(28, y - 2, 380, 26);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Because e is in client coordinates and the window follows the cursor, the press
            // offset stays fixed. Moving by the difference keeps the grabbed point under the
            // cursor, and hover tracking is skipped during the drag.
            if (e.Button == MouseButtons.Left && surukle != Point.Empty)
            {
                Location = new Point(Location.X + e.X - surukle.X, Location.Y + e.Y - surukle.Y);
                return;
            }

            // Tests targets in a fixed order, close first. The main button counts only when no
            // work is running.
            int n = rKapat.Contains(e.Location) ? 0 : rKlasor.Contains(e.Location) ? 1 :
                rSec1.Contains(e.Location) ? 2 : rSec2.Contains(e.Location) ? 3 : rSec3.Contains(e.Location) ? 4 :
                (rDugme.Contains(e.Location) && asama != 1) ? 5 : -1;
            // Repaints only when the hovered target changes, not on every mouse move.
            if (n != fare) { fare = n; Cursor = n >= 0 ? Cursors.Hand : Cursors.Default; Invalidate(); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            surukle = Point.Empty;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            // While work is running, the close button does nothing unless Islem.Indiriyor is true;
            // the click is consumed either way.
            if (rKapat.Contains(e.Location)) { if (asama != 1 || Islem.Indiriyor) Close(); return; }
            if (asama == 0)
            {
                if (rKlasor.Contains(e.Location)) { KlasorSec(); return; }
                // The first row toggles the settings-removal flag in uninstall mode and the
                // desktop shortcut flag in install mode.
                if (rSec1.Contains(e.Location)) { if (kaldirma) secAyarlar = !secAyarlar; else secMasaustu = !secMasaustu; Invalidate(); return; }
                if (rSec2.Contains(e.Location)) { secBaslat = !secBaslat; Invalidate(); return; }
                if (rSec3.Contains(e.Location)) { secCalistir = !secCalistir; Invalidate(); return; }
            }
            if (rDugme.Contains(e.Location))
            {
                // In phase 1 the button is inert; in phases 2 and 3 it closes the window,
                // launching first only in the "BAŞLAT" case.
                if (asama == 0) Baslat();
                else if (asama == 2 && !kaldirma && !secCalistir) { LauncherAc(); Close(); }
                else if (asama >= 2) Close();
                return;
            }
            // A drag starts only from the top 100 px, and only when no control handled the press,
            // since every branch above returns.
            if (e.Y < 100) surukle = e.Location;
        }

        private void KlasorSec()
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog())
            {
                d.Description = "Alchemy İstemci ve Launcher'ın kurulacağı klasörü seç. Yolda boşluk olmamalı.";
                // Preselects the current folder only if it exists, so the dialog does not open on
                // a missing path.
                d.SelectedPath = Directory.Exists(klasor) ? klasor : "";
                if (d.ShowDialog(this) != DialogResult.OK) return;
                // The chosen path is not checked here; Baslat checks it through
                // Islem.KurulumYolunuDogrula before any work starts.
                klasor = d.SelectedPath;
                Invalidate();
            }
        }

        private void LauncherAc()
        {
            try
            {
                // Prefers the folder Islem reports as installed and falls back to the chosen one
                // when that is null. A failure to start the process is silently ignored.
                string kurulu = Islem.KuruluKlasor() ?? klasor;
                Process.Start(new ProcessStartInfo(Path.Combine(kurulu, Sabit.Exe)) { WorkingDirectory = kurulu });
            }
            catch { }
        }

        private void Baslat()
        {
            if (!kaldirma)
            {
                try
                {
                    // A rejected path shows its message and returns, so the window stays on the
                    // options form.
                    Islem.KurulumYolunuDogrula(klasor);
                }
                catch (Exception e)
                {
                    MessageBox.Show(this, e.Message, "Alchemy Kurulum", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Asks before installing into a folder that has any file or subfolder; any answer
                // other than Yes cancels and keeps the options form.
                if (Directory.Exists(klasor) && Directory.GetFileSystemEntries(klasor).Length > 0)
                    if (MessageBox.Show(this, "Seçilen klasör boş değil. Kurulum bazı mevcut dosyaların üzerine yazabilir. Devam etmeden önce önemli dosyalarını yedekle.\n\n" + klasor,
                        "Mevcut klasör", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            }
            // The phase changes before the thread starts, so the next paint hides the options,
            // clears their hit areas and greys the button.
            asama = 1;
            Invalidate();
            // Running as a background thread means closing the window ends the process without
            // waiting for the install or uninstall to finish.
            new Thread(delegate ()
            {
                try
                {
                    if (kaldirma) Islem.Kaldir(secAyarlar, Durum);
                    else Islem.Kur(klasor, secMasaustu, secBaslat, Durum);
                    // On a finished uninstall, durum keeps the last text reported through Durum;
                    // only an install replaces it with the summary.
                    asama = 2;
                    if (!kaldirma)
                    {
                        durum = "Alchemy İstemci ve Launcher kuruldu:\n" + klasor;
                        // The launcher is started on the UI thread through BeginInvoke rather than
                        // from the worker.
                        if (secCalistir) BeginInvoke((MethodInvoker)LauncherAc);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    asama = 3;
                    durum = "Bu klasöre yazılamıyor. Kurulumu yeniden açıp başka bir klasör seç (örneğin varsayılan klasör).";
                }
                catch (Exception e)
                {
                    asama = 3;
                    durum = e.Message;
                }
                // Posts one final repaint so the done or error phase appears.
                try { BeginInvoke((MethodInvoker)Invalidate); } catch { }
            }) { IsBackground = true }.Start();
        }
    }
}
