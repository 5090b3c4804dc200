/*
 * Dice window that rolls a chosen number of random integers between two inclusive bounds. It lists
 * each roll and the sum in a list box and shows the sum in a separate text. The last sum is kept
 * so that a language change can relabel the total without rolling again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pen_Paper_Main
{
    public partial class Würfel : Window
    {
        private readonly Random rnd = new Random();
        /// <summary>
        /// Sum of the most recent roll, redisplayed by ApplyLanguage, and 0 before the first roll.
        /// </summary>
        int _lastTotal = 0;

        public Würfel()
        {
            InitializeComponent();
            // Initial Sprache setzen
            ApplyLanguage(SessionState.LanguageCode);

            SessionState.LanguageChanged += OnLanguageChanged;
            // Event Handler später saubermachen (detach)
            Unloaded += (_, __) => SessionState.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(string code)
            => Dispatcher.Invoke(() => ApplyLanguage(code));

        /// <summary>
        /// Read from SessionState on each use, so totals written after a language change use the
        /// current word.
        /// </summary>
        private string TotalLabel =>
            SessionState.LanguageCode == "en-US" ? "Total" : "Gesamt";

        private void ApplyLanguage(string code)
        {
            if (code == "en-US")
            {
                Title = "Roll";
                TxtHeader.Text = "🎲 Roll";
                LblVon.Text = "From:";
                LblBis.Text = "To:";
                LblAnzahl.Text = "Count:";
                BtnRoll.Content = "🎲 Roll";
                LblErgebnisse.Text = "📜 Results";
            }
            else
            {
                Title = "Würfeln";
                TxtHeader.Text = "🎲 Würfeln";
                LblVon.Text = "Von:";
                LblBis.Text = "Bis:";
                LblAnzahl.Text = "Anzahl:";
                BtnRoll.Content = "🎲 Würfeln";
                LblErgebnisse.Text = "📜 Ergebnisse";
            }
            // Gesamtanzeige nachziehen
            TxtGesamtAnzeige.Text = $"{TotalLabel}: {_lastTotal}";
        }

        /// <summary>
        /// Text that does not parse as an integer falls back to from 1, to 6 and count 1, so empty
        /// fields roll one six-sided die. Each roll replaces the previous list.
        /// </summary>
        private void Wuerfeln_Click(object sender, RoutedEventArgs e)
        {
            // verschiedene Würfel hier zu simulieren
            int von = int.TryParse(TxtVon.Text, out var v) ? v : 1;
            int bis = int.TryParse(TxtBis.Text, out var b) ? b : 6;
            int anzahl = int.TryParse(TxtAnzahl.Text, out var a) ? a : 1;

            // Equal bounds are rejected as well, so a valid range always holds at least two
            // values.
            if (bis <= von)
            {
                MessageBox.Show("'Bis' muss größer sein als 'Von'");
                return;
            }

            // Zero or negative counts roll once instead of being refused.
            if (anzahl < 1) anzahl = 1;

            LstErgebnisse.Items.Clear();
            int gesamt = 0;

            for (int i = 0; i < anzahl; i++)
            {
                // Next excludes its upper argument, hence bis + 1. For example, von 1 and bis 6
                // call Next(1, 7), which returns 1 through 6.
                int wurf = rnd.Next(von, bis + 1); // inkl. beiden Grenzen
                gesamt += wurf;
                LstErgebnisse.Items.Add($"Wurf {i + 1}: {wurf}");
            }
            // Stored so that ApplyLanguage can rebuild the total text after a later language
            // switch.
            _lastTotal = gesamt;
            TxtGesamtAnzeige.Text = $"{TotalLabel}: {gesamt}";
            LstErgebnisse.Items.Add("---");
            LstErgebnisse.Items.Add($"{TotalLabel}: {gesamt}");
        }
    }
}
