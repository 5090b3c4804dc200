/*
 * Character list window that loads every character from the characters list endpoint when it opens
 * and binds them to GridChars. Delete posts the selected row's name with the session username and
 * then reloads. New opens CharaktereNeu as a modal dialog and reloads only when that dialog
 * reports success. Every failure while loading clears the grid rather than leaving stale rows.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;

namespace Pen_Paper_Main
{
    public partial class CharakterListe : Window
    {
        public CharakterListe()
        {
            InitializeComponent();
            Loaded += async (_, __) => await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Declared outside the try so the JsonException handler can show what the server
            // actually returned.
            string json = "";
            try
            {
                json = await Api.GetStringAsync("characters.php?action=list");

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (!root.TryGetProperty("ok", out var okProp) || !okProp.GetBoolean())
                {
                    var msg = root.TryGetProperty("error", out var e) ? e.GetString() : "Unbekannter Fehler";
                    MessageBox.Show("Server-Fehler: " + msg);
                    GridChars.ItemsSource = null;
                    return;
                }

                // A successful reply without an "items" array clears the grid without any message.
                if (!root.TryGetProperty("items", out var arr) || arr.ValueKind != JsonValueKind.Array)
                {
                    GridChars.ItemsSource = null;
                    return;
                }

                var list = new List<CharacterRow>();
                foreach (var el in arr.EnumerateArray())
                {
                    // Missing fields default to 0 or an empty string, but a present field of the
                    // wrong JSON type throws and ends in the general catch below.
                    list.Add(new CharacterRow
                    {
                        Character_Id = el.TryGetProperty("character_id", out var cid) ? cid.GetInt32() : 0,
                        User_Id = el.TryGetProperty("user_id", out var uid) ? uid.GetInt32() : 0,
                        Username = el.TryGetProperty("username", out var u) ? (u.GetString() ?? "") : "",
                        Name = el.TryGetProperty("name", out var n) ? (n.GetString() ?? "") : ""
                    });
                }
                GridChars.ItemsSource = list;
            }
            catch (JsonException)
            {
                // Only the first 800 characters are shown, followed by an ellipsis, so a long body
                // does not overflow the message box.
                var preview = json.Length > 800 ? json.Substring(0, 800) + " …" : json;
                MessageBox.Show("Ungültige JSON-Antwort vom Server:\n\n" + preview, "Parserfehler");
                GridChars.ItemsSource = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Laden:\n" + ex.Message);
                GridChars.ItemsSource = null;
            }
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (GridChars.SelectedItem is not CharacterRow row || !SessionState.IsLoggedIn)
            { MessageBox.Show("Bitte Eintrag auswählen / anmelden."); return; }

            // The URL is already absolute, so BuildUrl keeps it; both values are escaped, e.g. the
            // name "Zwerg Eins" becomes "Zwerg%20Eins", and the request body is an empty JSON
            // object.
            var url = $"{Api.Base}/characters.php?action=delete&username={Uri.EscapeDataString(SessionState.Username ?? "")}&name={Uri.EscapeDataString(row.Name)}";
            try
            {
                var body = await Api.PostJsonAsync(url, new { });
                using var doc = JsonDocument.Parse(body);
                // Only the JSON literal true counts as success; a missing "ok" or a value such as
                // 1 shows the raw body.
                if (!doc.RootElement.TryGetProperty("ok", out var ok) || ok.ValueKind != JsonValueKind.True)
                    MessageBox.Show("Löschen fehlgeschlagen:\n" + body);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Löschen:\n" + ex.Message);
            }
            await LoadAsync();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            var neu = new CharaktereNeu { Owner = this };
            // The reload task is discarded, so its errors surface only through LoadAsync's own
            // message boxes.
            if (neu.ShowDialog() == true) _ = LoadAsync();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
