// Stand-in for the download server at Sabit.Kok. Serves one folder on 127.0.0.1 and computes what it
// says from the files there: paket.json from the client package archive (the folder's .zip file),
// launcher.json from AlchemyLauncher.exe and the signature text beside it (AlchemyLauncher.exe.imza).
// The archive honours "Range: bytes=N-"; query strings are ignored; anything else is 404.
// Kullanım: Sunucu.exe <klasör> <port>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace AlchemySunucu
{
    internal static class Program
    {
        private static string klasor, kok;

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Kullanım: Sunucu.exe <klasör> <port>");
                return 2;
            }
            klasor = Path.GetFullPath(args[0]);
            kok = "http://127.0.0.1:" + int.Parse(args[1]) + "/";
            HttpListener dinleyici = new HttpListener();
            dinleyici.Prefixes.Add(kok);
            dinleyici.Start();
            Console.WriteLine("Sunucu hazır: " + kok + " <- " + klasor);
            while (true)
            {
                HttpListenerContext baglam = dinleyici.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Cevapla(baglam); });
            }
        }

        private static void Cevapla(HttpListenerContext baglam)
        {
            HttpListenerResponse cevap = baglam.Response;
            try
            {
                string ad = Uri.UnescapeDataString(baglam.Request.Url.AbsolutePath.TrimStart('/'));
                string arsiv = Directory.GetFiles(klasor, "*.zip").OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault();
                string launcher = Path.Combine(klasor, "AlchemyLauncher.exe");
                Console.WriteLine(baglam.Request.HttpMethod + " /" + ad + " " + baglam.Request.Headers["Range"]);
                if (ad == "paket.json" && arsiv != null)
                {
                    long acik = 0;
                    using (ZipArchive zip = ZipFile.OpenRead(arsiv))
                        foreach (ZipArchiveEntry kayit in zip.Entries) acik += kayit.Length;
                    Json(cevap, new Dictionary<string, object>
                    {
                        { "url", kok + Uri.EscapeDataString(Path.GetFileName(arsiv)) },
                        { "sha256", Ozet(SHA256.Create(), arsiv) },
                        { "boyut", new FileInfo(arsiv).Length },
                        { "acik", acik }
                    });
                }
                else if (ad == "launcher.json" && File.Exists(launcher))
                {
                    string imza = launcher + ".imza";
                    Json(cevap, new Dictionary<string, object>
                    {
                        { "surum", FileVersionInfo.GetVersionInfo(launcher).FileMinorPart },
                        { "md5", Ozet(MD5.Create(), launcher) },
                        { "imza", File.Exists(imza) ? File.ReadAllText(imza).Trim() : "" }
                    });
                }
                else if (ad == "AlchemyLauncher.exe" && File.Exists(launcher)) Dosya(baglam, launcher);
                else if (arsiv != null && ad == Path.GetFileName(arsiv)) Dosya(baglam, arsiv);
                else cevap.StatusCode = 404;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                try { cevap.StatusCode = 500; } catch { }
            }
            try { cevap.Close(); } catch { }
        }

        private static string Ozet(HashAlgorithm algoritma, string yol)
        {
            using (algoritma)
            using (FileStream fs = File.OpenRead(yol))
                return string.Concat(algoritma.ComputeHash(fs).Select(b => b.ToString("x2")));
        }

        private static void Json(HttpListenerResponse cevap, Dictionary<string, object> veri)
        {
            byte[] govde = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(veri));
            cevap.ContentType = "application/json; charset=utf-8";
            cevap.ContentLength64 = govde.Length;
            cevap.OutputStream.Write(govde, 0, govde.Length);
        }

        // "Range: bytes=N-" gets 206 Partial Content from byte N on; other requests get the whole file.
        private static void Dosya(HttpListenerContext baglam, string yol)
        {
            HttpListenerResponse cevap = baglam.Response;
            using (FileStream fs = File.OpenRead(yol))
            {
                long bas = 0, boy = fs.Length;
                string aralik = baglam.Request.Headers["Range"];
                if (aralik != null && aralik.StartsWith("bytes=") && aralik.EndsWith("-") && long.TryParse(aralik.Substring(6, aralik.Length - 7), out bas))
                {
                    if (bas >= boy)
                    {
                        cevap.StatusCode = 416;
                        cevap.AddHeader("Content-Range", "bytes */" + boy);
                        return;
                    }
                    cevap.StatusCode = 206;
                    cevap.AddHeader("Content-Range", "bytes " + bas + "-" + (boy - 1) + "/" + boy);
                    fs.Seek(bas, SeekOrigin.Begin);
                }
                cevap.ContentType = "application/octet-stream";
                cevap.ContentLength64 = boy - bas;
                fs.CopyTo(cevap.OutputStream, 1 << 16);
            }
        }
    }
}
