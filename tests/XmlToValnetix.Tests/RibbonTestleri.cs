/*
 * Builds a ribbon in a shown form and adds a tab, a group and a large button bound to a menu item.
 * It checks three things: a click runs the item's handler and raises KomutCalisti once each,
 * DurumuDenetle copies the item's disabled state onto the button, and a menu copy holds items
 * added by the item's DropDownOpening handler.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using XmlToValnetix.Arayuz;
using Xunit;

namespace XmlToValnetix.Tests
{
    // Şerit: menüden kurulan düğme menü öğesinin komutunu çalıştırır ve etkinliğini menü öğesinden alır.
    public class RibbonTestleri
    {
        [Fact]
        public void DugmeMenuOgesiniCalistirirVeEtkinliginiIzler()
        {
            Arayuz.Calistir(() =>
            {
                int tiklama = 0, bildirim = 0;
                var oge = new ToolStripMenuItem("Çizgi Çiz", null, (s, e) => tiklama++);
                using (var form = new Form())
                {
                    var ribbon = new RibbonCubugu();
                    ribbon.KomutCalisti += () => bildirim++;
                    form.Controls.Add(ribbon);
                    form.Show();
                    RibbonDugmesi dugme = ribbon.SekmeEkle("Giriş").GrupEkle("Çizim").DugmeEkle(oge, DugmeBoyu.Buyuk, "Çizgi");

                    // fare tıklamasının düştüğü yer: Control.OnClick
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(dugme, new object[] { EventArgs.Empty });
                    Assert.Equal(1, tiklama);
                    // A single click must give exactly one item click and one notification, not
                    // two.
                    Assert.Equal(1, bildirim);

                    oge.Enabled = false;
                    // The button is only checked after DurumuDenetle is called on it.
                    dugme.DurumuDenetle();
                    Assert.False(dugme.Enabled);

                    // Açılırken doldurulan menünün kopyası o öğeleri de taşır.
                    var tembel = new ToolStripMenuItem("Ölçü Stili");
                    tembel.DropDownOpening += (s, e) => { tembel.DropDownItems.Clear(); tembel.DropDownItems.Add("Standart"); };
                    // The item starts with no entries, so "Standart" can be the copy's first item
                    // only if the opening handler ran before the copy was built.
                    Assert.Equal("Standart", ribbon.MenuKopyasi(tembel).Items[0].Text);
                }
            });
        }
    }
}
