/*
 * Shows one user's campaign: on load it finds or creates the campaign owned by the given username,
 * then loads that user's characters with their assignment state and the campaign's latest note.
 * The campaign id found first is kept in _campaignId, and the note, assignment-lookup and assign
 * steps skip or refuse while it is null. Labels follow SessionState's language and are redrawn
 * when its change event fires. Every server call goes through Api, and each JSON reply is read
 * with JsonDocument. Results and errors are reported in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Text.Json;

namespace Pen_Paper_Main
{
    public partial class KampangenDetails : Window
    {
        private readonly string _ownerUsername;
        /// <summary>
        /// Stays null until a campaign_id arrives from EnsureCampaignAsync or a save reply.
        /// </summary>
        private int? _campaignId;

        public KampangenDetails(string ownerUsername)
        {
            InitializeComponent();
            _ownerUsername = ownerUsername;

            // The loads run in this order because the assignment lookup and the note load read the
            // _campaignId that EnsureCampaignAsync sets. An exception escaping any step, such as a
            // failed GET, shows one message box and skips the steps after it.
            Loaded += async (_, __) =>
            {
                try
                {
                    await EnsureCampaignAsync();
                    await LoadMyCharactersAsync();
                    await LoadLatestNoteAsync();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fehler beim Laden:\n" + ex.Message);
                }
            };

            // The handler is removed on Unloaded so the session-wide event stops calling into this
            // window after it unloads.
            ApplyLanguage(SessionState.LanguageCode);
            SessionState.LanguageChanged += OnLanguageChanged;
            Unloaded += (_, __) => SessionState.LanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the label update on the window's UI thread, whatever thread
        /// raises the event.
        /// </summary>
        private void OnLanguageChanged(string code) => Dispatcher.Invoke(() => ApplyLanguage(code));

        private void ApplyLanguage(string code)
        {
            // Only the exact code "en-US" selects English; any other value, null included, falls
            // back to German.
            if (code == "en-US")
            {
                Title = "Campaign Details";
                TabHdrAllg.Text = "📝 General"; LblTitel.Text = "Title:"; LblDesc.Text = "Description:"; BtnSaveGeneral.Content = "💾 Save";
                TabHdrChars.Text = "🧙 Characters"; LblMeineChars.Text = "My characters:"; BtnAssign.Content = "⮕ Assign to this campaign"; BtnUnassign.Content = "⮌ Remove from campaign";
                TabHdrNotes.Text = "📚 Notes"; LblNeuesteNotiz.Text = "Latest note"; BtnSaveNote.Content = "💾 Save note";
            }
            else
            {
                Title = "Kampagnendetails";
                TabHdrAllg.Text = "📝 Allgemein"; LblTitel.Text = "Titel:"; LblDesc.Text = "Beschreibung:"; BtnSaveGeneral.Content = "💾 Speichern";
                TabHdrChars.Text = "🧙 Charaktere"; LblMeineChars.Text = "Meine Charaktere:"; BtnAssign.Content = "⮕ Dieser Kampagne zuweisen"; BtnUnassign.Content = "⮌ Aus Kampagne entfernen";
                TabHdrNotes.Text = "📚 Notizen"; LblNeuesteNotiz.Text = "Neueste Notiz"; BtnSaveNote.Content = "💾 Notiz speichern";
            }
        }

        /// <summary>
        /// Asks for the owner's existing campaign first and posts ensure_for_owner only when the
        /// GET reply is not parseable or has no campaign_id. The GET request itself sits outside
        /// the try, so a network failure propagates instead of leading to creation.
        /// </summary>
        private async Task EnsureCampaignAsync()
        {
            // GET
            var getBody = await Api.GetStringAsync($"campaigns.php?action=get_for_owner&owner_username={Uri.EscapeDataString(_ownerUsername)}");
            try
            {
                using var d = JsonDocument.Parse(getBody);
                var root = d.RootElement;
                if (root.TryGetProperty("campaign_id", out var cid))
                {
                    _campaignId = cid.GetInt32();
                    // A missing or JSON-null title or description becomes an empty string. A
                    // non-string value throws inside this try and, like a non-numeric campaign_id,
                    // sends control on to the ensure call.
                    TxtTitle.Text = root.TryGetProperty("title", out var t) ? (t.GetString() ?? "") : "";
                    TxtDesc.Text = root.TryGetProperty("description", out var ds) ? (ds.GetString() ?? "") : "";
                    return;
                }
            }
            catch { /* ensure weiter unten */ }

            // Ensure
            var ensureBody = await Api.PostJsonAsync(
                "campaigns.php?action=ensure_for_owner",
                new { owner_username = _ownerUsername }
            );
            // This parse is not guarded, so an unparseable ensure reply throws to the Loaded
            // handler.
            using var d2 = JsonDocument.Parse(ensureBody);
            var r2 = d2.RootElement;
            if (r2.TryGetProperty("campaign_id", out var cid2))
            {
                _campaignId = cid2.GetInt32();
                // If the reply has no title or a null title, "Meine Kampagne" is used.
                TxtTitle.Text = r2.TryGetProperty("title", out var t2) ? (t2.GetString() ?? "Meine Kampagne") : "Meine Kampagne";
                TxtDesc.Text = r2.TryGetProperty("description", out var ds2) ? (ds2.GetString() ?? "") : "";
            }
            else
            {
                // _campaignId stays null here, so the later loads skip the note and the assignment
                // lookup.
                MessageBox.Show("Kampagne konnte nicht erstellt werden:\n" + ensureBody);
            }
        }

        /// <summary>
        /// Only the title is trimmed and required; the description is sent exactly as typed.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            var title = TxtTitle.Text.Trim();
            var desc = TxtDesc.Text;
            if (string.IsNullOrWhiteSpace(title)) { MessageBox.Show("Titel fehlt."); return; }

            try
            {
                var body = await Api.PostJsonAsync(
                    "campaigns.php?action=update_for_owner",
                    new { owner_username = _ownerUsername, title, description = desc }
                );
                using var d = JsonDocument.Parse(body);
                var root = d.RootElement;
                // Any campaign_id in the reply replaces _campaignId, even when ok turns out false.
                if (root.TryGetProperty("campaign_id", out var cid)) _campaignId = cid.GetInt32();
                // ok must be present and a JSON boolean. Any other kind makes GetBoolean throw,
                // and the general catch reports it as an invalid server reply.
                if (root.TryGetProperty("ok", out var ok) && ok.GetBoolean())
                    MessageBox.Show("Gespeichert.");
                else
                    MessageBox.Show("Speichern fehlgeschlagen:\n" + body);
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show("Fehler beim Speichern:\n" + ex.Message);
            }
            catch
            {
                MessageBox.Show("Ungültige Antwort vom Server.");
            }
        }

        /// <summary>
        /// Treats the first element of items as the latest note. A parse error, or an item without
        /// a string text, is swallowed and leaves the box unchanged. The GET itself is outside the
        /// try, so a request failure reaches the caller.
        /// </summary>
        private async Task LoadLatestNoteAsync()
        {
            if (_campaignId is null) return;

            var json = await Api.GetStringAsync($"notes.php?action=list&campaign_id={_campaignId}");
            try
            {
                using var d = JsonDocument.Parse(json);
                if (d.RootElement.TryGetProperty("items", out var arr) && arr.ValueKind == JsonValueKind.Array && arr.GetArrayLength() > 0)
                {
                    NoteInput.Text = arr[0].GetProperty("text").GetString() ?? "";
                }
                else
                {
                    // A missing, non-array or empty items list clears the input.
                    NoteInput.Clear();
                }
            }
            catch
            {
                // ignore
            }
        }

        private async void SaveNotes_Click(object sender, RoutedEventArgs e)
        {
            if (_campaignId is null)
            {
                MessageBox.Show("Keine Kampagne gefunden.");
                return;
            }

            // Whitespace-only input counts as empty, and the trimmed text is what gets sent.
            var txt = (NoteInput.Text ?? "").Trim();
            if (txt.Length == 0)
            {
                MessageBox.Show("Text darf nicht leer sein.");
                return;
            }

            try
            {
                // author_id comes from SessionState.UserId, not from the campaign owner.
                var body = await Api.PostJsonAsync(
                    "notes.php?action=add",
                    new { campaign_id = _campaignId.Value, author_id = SessionState.UserId, text = txt }
                );
                using var d = JsonDocument.Parse(body);
                if (d.RootElement.TryGetProperty("ok", out var ok) && ok.GetBoolean())
                {
                    MessageBox.Show("Notiz gespeichert.");
                    // The reload replaces the input with the first listed note.
                    await LoadLatestNoteAsync();
                }
                else
                {
                    MessageBox.Show("Speichern fehlgeschlagen:\n" + body);
                }
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show("Fehler beim Speichern:\n" + ex.Message);
            }
            catch (Exception)
            {
                MessageBox.Show("Ungültige Antwort vom Server.");
            }
        }

        /// <summary>
        /// Fetches the full character list and keeps entries whose username matches the owner,
        /// ignoring case. An entry with no username property passes the filter. Missing ids default
        /// to 0 and missing strings to "". Assigned starts false and is set later by
        /// LoadMyCharactersAsync.
        /// </summary>
        private async Task<List<CharacterRow>> FetchMyCharactersAsync()
        {
            var json = await Api.GetStringAsync("characters.php?action=list");
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            var list = new List<CharacterRow>();
            // A reply without an items array yields an empty list rather than an error.
            if (!root.TryGetProperty("items", out var arr) || arr.ValueKind != JsonValueKind.Array)
                return list;

            foreach (var el in arr.EnumerateArray())
            {
                // nur eigene Charaktere
                if (el.TryGetProperty("username", out var u) &&
                    !string.Equals(u.GetString(), _ownerUsername, StringComparison.OrdinalIgnoreCase))
                    continue;

                list.Add(new CharacterRow
                {
                    Character_Id = el.TryGetProperty("character_id", out var cid) ? cid.GetInt32() : 0,
                    User_Id = el.TryGetProperty("user_id", out var uid) ? uid.GetInt32() : 0,
                    Username = el.TryGetProperty("username", out var uu) ? (uu.GetString() ?? "") : "",
                    Name = el.TryGetProperty("name", out var n) ? (n.GetString() ?? "") : "",
                    Assigned = false
                });
            }
            return list;
        }

        /// <summary>
        /// Lists characters with a campaign_id filter and collects the ids whose assigned flag is
        /// true or a nonzero number. For example, {character_id: 5, assigned: 1} adds 5, while
        /// {character_id: 6, assigned: "1"} does not, because strings count as unassigned. Entries
        /// with a missing id (0) are never added.
        /// </summary>
        private async Task<HashSet<int>> FetchAssignedIdsForCampaignAsync(int campaignId)
        {
            var json = await Api.GetStringAsync($"characters.php?action=list&campaign_id={campaignId}");
            using var doc = JsonDocument.Parse(json);
            var set = new HashSet<int>();

            if (doc.RootElement.TryGetProperty("items", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                foreach (var el in arr.EnumerateArray())
                {
                    int id = el.TryGetProperty("character_id", out var cid) ? cid.GetInt32() : 0;
                    // assigned kann true/false oder 1/0 sein 
                    bool assigned = false;
                    if (el.TryGetProperty("assigned", out var a))
                    {
                        assigned = a.ValueKind switch
                        {
                            JsonValueKind.True => true,
                            JsonValueKind.False => false,
                            JsonValueKind.Number => a.GetInt32() != 0,
                            _ => false
                        };
                    }
                    if (assigned && id > 0) set.Add(id);
                }
            }
            return set;
        }

        /// <summary>
        /// Catches all its own exceptions, so a failure here still lets the Loaded handler go on to
        /// the note load.
        /// </summary>
        private async Task LoadMyCharactersAsync()
        {
            try
            {
                var myChars = await FetchMyCharactersAsync();

                // With no campaign, or an id of 0 or less, every row keeps Assigned = false.
                if (_campaignId is int cid && cid > 0)
                {
                    var assigned = await FetchAssignedIdsForCampaignAsync(cid);
                    // Each character is marked by looking up its id in the assigned set, so a set
                    // lookup replaces a nested search.
                    foreach (var c in myChars)
                        c.Assigned = assigned.Contains(c.Character_Id);
                }

                GridMyChars.ItemsSource = myChars;
            }
            catch (JsonException je)
            {
                MessageBox.Show("Ungültige JSON-Antwort beim Laden der Charaktere:\n" + je.Message, "Parserfehler");
                // The grid is emptied on error so no stale rows stay bound.
                GridMyChars.ItemsSource = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Laden der Charaktere:\n" + ex.Message);
                GridMyChars.ItemsSource = null;
            }
        }

        /// <summary>
        /// On success only the local row flag changes. CharacterRow raises no change notifications,
        /// so Items.Refresh is what redraws the grid.
        /// </summary>
        private async void AssignSelectedToCampaign_Click(object sender, RoutedEventArgs e)
        {
            if (_campaignId is null) { MessageBox.Show("Keine Kampagne vorhanden."); return; }
            if (GridMyChars.SelectedItem is not CharacterRow c) { MessageBox.Show("Bitte einen Charakter auswählen."); return; }

            try
            {
                var body = await Api.PostJsonAsync(
                    "characters.php?action=assign",
                    new { character_id = c.Character_Id, campaign_id = _campaignId.Value }
                );
                using var d = JsonDocument.Parse(body);
                if (d.RootElement.TryGetProperty("ok", out var ok) && ok.GetBoolean())
                {
                    c.Assigned = true;
                    GridMyChars.Items.Refresh();
                    MessageBox.Show($"„{c.Name}“ wurde der Kampagne zugewiesen.");
                }
                else MessageBox.Show("Zuweisen fehlgeschlagen:\n" + body);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Zuweisen:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Sends the same assign action with a JSON null campaign_id. Unlike assigning, this does
        /// not require _campaignId.
        /// </summary>
        private async void UnassignSelectedFromCampaign_Click(object sender, RoutedEventArgs e)
        {
            if (GridMyChars.SelectedItem is not CharacterRow c) { MessageBox.Show("Bitte einen Charakter auswählen."); return; }

            try
            {
                // Gleiches API-Endpoint, aber mit campaign_id: null
                var body = await Api.PostJsonAsync(
                    "characters.php?action=assign",
                    new { character_id = c.Character_Id, campaign_id = (int?)null }
                );
                using var d = JsonDocument.Parse(body);
                if (d.RootElement.TryGetProperty("ok", out var ok) && ok.GetBoolean())
                {
                    c.Assigned = false;
                    GridMyChars.Items.Refresh();
                    MessageBox.Show($"„{c.Name}“ wurde aus der Kampagne entfernt.");
                }
                else MessageBox.Show("Entfernen fehlgeschlagen:\n" + body);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Entfernen:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Row type bound to GridMyChars. Assigned is the only property changed after loading.
        /// </summary>
        private class CharacterRow
        {
            public int Character_Id { get; set; }
            public int User_Id { get; set; }
            public string Username { get; set; } = "";
            public string Name { get; set; } = "";
            public bool Assigned { get; set; }
        }
    }
}
