using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace XmlToValnetix.Tests
{
    // WinForms pencereleri ve kontrolleri (CizimPaneli dahil) tek bir STA iş parçacığında açılır (Mono'nun WinForms'u arayüzü ilk açan iş parçacığına
    // bağlar); hata test iş parçacığına taşınır.
    internal static class Arayuz
    {
        private static readonly BlockingCollection<Action> Isler = new BlockingCollection<Action>();

        static Arayuz()
        {
            // Background thread, so the consumer loop, which never ends, does not keep the test
            // process alive.
            var is_ = new Thread(() => { foreach (Action islem in Isler.GetConsumingEnumerable()) islem(); }) { IsBackground = true };
            is_.SetApartmentState(ApartmentState.STA);
            is_.Start();
        }

        public static void Calistir(Action islem)
        {
            Exception hata = null;
            using (var bitti = new ManualResetEventSlim())
            {
                // The exception is caught and the event set in finally, so Calistir never waits
                // forever when the work throws.
                Isler.Add(() => { try { islem(); } catch (Exception e) { hata = e; } finally { bitti.Set(); } });
                bitti.Wait();
            }
            // Wrapping keeps the UI thread's exception and stack as the inner exception.
            if (hata != null) throw new Exception("Arayüz iş parçacığında hata", hata);
        }

        /// <summary>Kabın bütün alt kontrolleri, iç içe olanlar da (her kontrol kendi alt kontrollerinden önce).</summary>
        public static IEnumerable<Control> Hepsi(Control kap) => kap.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Hepsi(c)));
    }
}
