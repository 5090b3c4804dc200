/*
 * Settings window for choosing the UI language. On load it selects the combo box item whose Tag
 * equals SessionState.LanguageCode, defaulting to "de-DE". Save writes the chosen item's Tag back
 * to SessionState.LanguageCode and relabels this window, English only for "en-US" and German
 * otherwise.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;


namespace Pen_Paper_Main
{
    public partial class Einstellungen : Window
    {
        public Einstellungen()
        {
            InitializeComponent();
            Loaded += (_, __) => InitUi();
        }

        private void InitUi()
        {
            var current = SessionState.LanguageCode ?? "de-DE";
            foreach (ComboBoxItem item in LanguageComboBox.Items)
            {
                // If no item's Tag matches, nothing is selected, and Save then does nothing until
                // the user picks an item.
                if (item.Tag as string == current) { LanguageComboBox.SelectedItem = item; break; }
            }
            ApplyLanguage(current);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (LanguageComboBox.SelectedItem is ComboBoxItem it &&
                it.Tag is string code &&
                !string.IsNullOrEmpty(code))
            {
                SessionState.LanguageCode = code;
                ApplyLanguage(code);
                // The confirmation already uses the newly chosen language.
                MessageBox.Show(code == "en-US" ? "Settings saved." : "Einstellungen gespeichert.");
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e) => Close();

        private void ApplyLanguage(string code)
        {
            // new CultureInfo throws for an unknown code, so each item's Tag must be a valid
            // culture name; the culture is set for the current thread only.
            var culture = new CultureInfo(code);
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;

            if (code == "en-US")
            {
                Title = "Settings";
                TxtHeader.Text = "Settings";
                TxtSub.Text = "Choose your preferred language.";
                LblLanguage.Text = "Language";
                BtnBack.Content = "Back";
                BtnSave.Content = "Save";

                // ComboBox items
                ((ComboBoxItem)LanguageComboBox.Items[0]).Content = "German";
                ((ComboBoxItem)LanguageComboBox.Items[1]).Content = "English";
            }
            else
            {
                Title = "Einstellungen";
                TxtHeader.Text = "Einstellungen";
                TxtSub.Text = "Wähle deine bevorzugte Sprache.";
                LblLanguage.Text = "Sprache";
                BtnBack.Content = "Zurück";
                BtnSave.Content = "Speichern";

                // ComboBox items
                ((ComboBoxItem)LanguageComboBox.Items[0]).Content = "Deutsch";
                ((ComboBoxItem)LanguageComboBox.Items[1]).Content = "English";
            }
        }
    }
}
