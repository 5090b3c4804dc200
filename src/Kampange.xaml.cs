/*
 * Campaign editor window that lists campaigns as id/title pairs from the campaigns list endpoint.
 * New posts a fixed default title with the session username. Save posts the selected id with the
 * edited title. Delete asks for confirmation and then posts the id in the query. Each of these
 * reports a non-ok reply through ShowIfFailed and then reloads the list, which also clears the
 * title box.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;

namespace Pen_Paper_Main
{
    public partial class Kampange : Window
    {
        public Kampange()
        {
            InitializeComponent();
            Loaded += async (_, __) => await LoadAsync();
        }

        private async Task LoadAsync()
        {
            string json = "";
            var items = new List<KeyValuePair<int, string>>();
            try
            {
                // Api.Base is prefixed here, so BuildUrl keeps the resulting absolute URL
                // unchanged.
                json = await Api.GetStringAsync(Api.Base + "/campaigns.php?action=list");
                using var doc = JsonDocument.Parse(json);
                // GetProperty throws when "items" is absent, so such a reply lands in the catch
                // with the raw body appended.
                var root = doc.RootElement.GetProperty("items");
                foreach (var el in root.EnumerateArray())
                {
                    int id = el.GetProperty("campaign_id").GetInt32();
                    string title = el.GetProperty("title").GetString() ?? "";
                    // The display text joins id and title with an em dash, e.g. 7 and
                    // "Drachenhort" give "7 — Drachenhort"; the selection handler splits on that
                    // same dash.
                    items.Add(new KeyValuePair<int, string>(id, $"{id} — {title}"));
                }
            }
            catch (Exception ex) { MessageBox.Show("Fehler beim Laden:\n" + ex.Message + "\n" + json); }
            // This runs after the catch too, so rows read before a failing element are still
            // shown.
            Lst.ItemsSource = items;
            TxtTitle.Text = "";
        }

        private async void New_Click(object sender, RoutedEventArgs e)
        {
            var payload = new
            {
                username = SessionState.Username,
                title = "Neue Kampagne",
                publish_date = (string?)null
            };

            try
            {
                // WICHTIG: richtiger Endpoint
                string body = await Api.PostJsonAsync(Api.Base + "/campaigns.php?action=create", payload);
                ShowIfFailed(body);
            }
            catch (Exception ex) { MessageBox.Show("Fehler:\n" + ex.Message); }

            await LoadAsync();
        }


        private void Lst_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Lst.SelectedItem is KeyValuePair<int, string> kv)
            {
                // Titel grob aus Anzeige ziehen (für echtes Update lieber Details laden)
                var parts = kv.Value.Split('—', 2);
                // Splitting into at most two parts keeps a title that itself contains the dash
                // whole: "7 — A — B" gives "A — B".
                TxtTitle.Text = parts.Length >= 2 ? parts[1].Trim() : "";
            }
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue must be the pair's Key, the campaign id; any other value, including no
            // selection, stops here.
            if (Lst.SelectedValue is not int id) { MessageBox.Show("Bitte Kampagne auswählen."); return; }
            var newTitle = TxtTitle.Text.Trim();
            if (string.IsNullOrWhiteSpace(newTitle)) { MessageBox.Show("Titel darf nicht leer sein."); return; }

            var payload = new { campaign_id = id, title = newTitle };
            try
            {
                string body = await Api.PostJsonAsync(Api.Base + "/campaigns.php?action=update", payload);
                ShowIfFailed(body);
            }
            catch (Exception ex) { MessageBox.Show("Fehler:\n" + ex.Message); }

            // Liste in jedem Fall neu laden:
            await LoadAsync();
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (Lst.SelectedValue is not int id) { MessageBox.Show("Bitte Kampagne auswählen."); return; }
            if (MessageBox.Show("Wirklich löschen?", "Bestätigung", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            try
            {
                string body = await Api.PostJsonAsync($"{Api.Base}/campaigns.php?action=delete&campaign_id={id}", new { });
                ShowIfFailed(body);
            }
            catch (Exception ex) { MessageBox.Show("Fehler:\n" + ex.Message); }
            await LoadAsync();
        }

        // Der Server meldet Erfolg mit "ok": true, sonst mit "error".
        private static void ShowIfFailed(string body)
        {
            // A body that is not JSON throws JsonException here, which the calling handler's catch
            // shows as a general error; only the literal true for "ok" counts as success.
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("ok", out var ok) || ok.ValueKind != JsonValueKind.True)
                MessageBox.Show("Fehlgeschlagen:\n" + body);
        }
    }
}
