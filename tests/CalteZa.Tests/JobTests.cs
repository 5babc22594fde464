using System.Linq;
using Xunit;

namespace CalteZa.Tests
{
    /// <summary>
    /// What the CalteZa app does for its user, done as the user does it on the phone's screen,
    /// each from a fresh start of the real App against the server stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Map_loads_the_region_moved_to_zooms_on_a_cluster_and_shows_a_pin_then_the_credits()
        {
            using var phone = new PhoneSession();
            // At start the map is not drawn yet, so the first load takes the app's default box:
            // Catanzaro's 11 places and 6 events, south of the app's own start view.
            var screen = phone.Do("show");
            // 17 = the 11 places plus the 6 events, all listed before the map has a view.
            Assert.Equal(17, screen.Split("(off screen) pin ").Length - 1);
            Assert.Contains("(off screen) pin Mostra: Rotella e il Novecento", screen);
            screen = phone.Do("pan 3 38.91 16.59 5");
            Assert.Contains("cluster of 9 pins", screen);
            Assert.Contains("] pin Ponte Bisantis", screen);

            screen = phone.Do("tap cluster of 9");
            Assert.Contains("] pin MARCA - Museo delle Arti di Catanzaro", screen);
            // Tapping the cluster zooms in until its nine pins stand apart.
            Assert.DoesNotContain("cluster of 9", screen);

            screen = phone.Do("tap pin MARCA");
            Assert.Contains("selected: MARCA", screen);
            Assert.Contains("MARCA - Museo delle Arti di Catanzaro\n  ★★★★☆", screen);
            // The screen after "back" still offers DETTAGLI, so the detail page closed where it
            // opened.
            Assert.Contains("DETTAGLI", phone.Do("tap DETTAGLI", "back"));
            // Moved south, the map asks the server for the places in its new bounds.
            Assert.Contains("] pin Parco Archeologico di Scolacium", phone.Do("pan 3 38.80 16.60 20"));

            screen = phone.Do("tap menù", "tap Credits");
            Assert.Contains("=== CreditsPage ===", screen);
            Assert.Contains("Smart Tourism in Calabria", screen);
            Assert.Contains("=== Esplora ===", phone.Do("tap exit.png"));
        }

        [Fact]
        public void List_searches_sorts_and_opens_and_hearts_from_list_and_detail_fill_the_favourites()
        {
            using var phone = new PhoneSession();
            // With no favourites the heart shows only an alert, which the next Do answers.
            Assert.Contains("Non hai ancora selezionato nessun punto di interesse", phone.Do("tap heart_button.png"));
            phone.Do("answer OK", "pan 3 38.91 16.59 5", "tap LISTA", "type 2 museo");
            // The list is read 800 ms later, so the typed search has taken effect.
            var screen = phone.After(800);
            Assert.Equal(2, Rows(screen));
            Assert.Contains("MUSMI", screen);

            phone.Do("type 2 ");
            // A blank search shows all 17 rows again, places and events.
            Assert.Equal(17, Rows(phone.After(800)));
            Assert.True(Before(phone.Do("tap 3"), "Basilica dell'Immacolata", "Catanzaro Jazz Fest"));
            screen = phone.Do("tap 4");
            Assert.True(Before(screen, "MARCA", "Basilica dell'Immacolata"));
            Assert.True(Before(screen, "Villa Trieste", "Basilica dell'Immacolata"));

            // Hearting row 6 turns its button full at once.
            Assert.Contains("[6] image button \"circle_heart_full.png\"", phone.Do("tap 6"));
            screen = phone.Do("tap Basilica dell'Immacolata");
            Assert.Contains("=== Basilica dell'Immacolata ===", screen);
            // With a favourite saved, the toolbar heart turns to selected_heart.png.
            Assert.Contains("toolbar: [1] selected_heart.png", screen);
            Assert.Contains("[5] image button \"circle_heart_full.png\"", phone.Do("tap 5"));

            screen = phone.Do("back", "back", "tap selected_heart.png");
            Assert.Contains("=== SELEZIONATI ===", screen);
            // Two favourites: one hearted from the list and one from the detail page.
            Assert.Equal(2, Rows(screen));
            Assert.Contains("button \"Crea itinerario\"\n", screen);
            Assert.Contains("button \"Pianifica la visita\"\n", screen);
            // A favourite event opens on the same navigation stack as a place.
            screen = phone.Do("back", "tap pin Natale al San Giovanni", "tap circle_heart_empty.png", "tap selected_heart.png", "tap Natale al San Giovanni", "tap selected_heart.png");
            Assert.Contains("4 QR-Code; back to: Natale al San Giovanni)", screen);
        }

        [Fact]
        public void Filter_by_place_dates_and_types_then_around_me_then_cleared()
        {
            using var phone = new PhoneSession();
            // A phone that knows no position of its own leaves "around me" off.
            Stubs.Phone.Position = null;
            Assert.DoesNotContain("KM", phone.Do("tap FILTRI", "tap Intorno"));
            phone.Do("type 1 Catanzaro");
            var screen = phone.After(800);
            Assert.Contains("[3] row Catanzaro, Calabria, Italia", screen);
            Assert.Contains("[5] row Catanzaro Lido, Catanzaro, Calabria, Italia", screen);

            phone.Do("tap 3", "tap PER DATA", "pick 5 2027-06-30", "tap PER TIPOLOGIA");
            screen = phone.Do("check 7", "check 15");
            Assert.Contains("[7] check box [x]\n  Museo", screen);
            Assert.Contains("[15] check box [x]\n  Mostra", screen);
            screen = phone.Do("tap search.png");
            Assert.Contains("map: centre 38.895,16.59", screen);
            // Word 6 of a pin line is the first word of its name. Only these three pins may stay
            // after the place, date and type filters, in this order.
            Assert.Equal(new[] { "MARCA", "MUSMI", "Mostra:" }, screen.Split('\n').Where(l => l.Contains("] pin ")).Select(l => l.Split(' ')[6]));

            // The position is set before PULISCI so that "around me" can use it.
            phone.Do("location 38.9077 16.5937", "tap FILTRI", "tap PULISCI", "tap Intorno");
            screen = phone.Do("slide 3 1");
            Assert.Contains("= \"Duomo di Catanzaro, Piazza Duomo, 88100 Catanzaro CZ\"", screen);
            Assert.Contains("1 KM", screen);
            screen = phone.Do("tap search.png");
            // 0.018° is about 2 km of latitude, which is twice the 1 KM set by the slider.
            Assert.Contains("map: centre 38.9077,16.5937, span 0.018°", screen);
            screen = phone.Do("tap LISTA");
            Assert.Contains("Chiesa di Sant'Omobono", screen);
            Assert.DoesNotContain("Parco della Biodiversità", screen);

            screen = phone.Do("back", "tap FILTRI", "tap PER TIPOLOGIA");
            // Number finds the box's own index, since the list of types may shift. PULISCI must
            // then untick it.
            Assert.DoesNotContain("[x]", phone.Do("check " + PhoneSession.Number(screen, "check box [ ]\n  Museo"), "tap PULISCI"));
            // With the types cleared, the "around me" centre and span still hold.
            Assert.Contains("map: centre 38.9077,16.5937, span 0.018°", phone.Do("tap search.png"));
        }

        [Fact]
        public void Signed_in_user_gets_recommendations_from_the_filter_page()
        {
            using var phone = new PhoneSession();
            // Signed out, the filter page does not offer suggestions.
            Assert.DoesNotContain("SUGGERITI PER TE", phone.Do("tap FILTRI"));
            phone.Do("back", "tab Profilo");
            phone.SignIn();
            var screen = phone.Do("tab Esplora", "tap FILTRI", "tap SUGGERITI PER TE");
            Assert.Contains("=== SUGGERIMENTI ===", screen);
            Assert.True(Before(screen, "MARCA - Museo delle Arti di Catanzaro", "Parco Archeologico di Scolacium"));
            // The suggestions list holds six rows.
            Assert.Equal(6, Rows(screen));
        }

        [Fact]
        public void Details_show_hours_openings_contacts_and_related_events_and_open_maps_audio_360_and_gallery()
        {
            using var phone = new PhoneSession();
            var screen = phone.Do("tab QR-Code", "scan poi:1");
            Assert.Contains("DUOMO DI CATANZARO\n  pin_chiesa.png\n  Cattedrale di Santa Maria Assunta", screen);
            Assert.Contains("Pomeriggio\n  DA: Lunedì A: Domenica\n  16:30 - 20:00", screen);
            Assert.Contains("DAL: 16/07/2027 13:00 AL:16/07/2027 16:00", screen);
            Assert.Contains("Phone: +39 0961 721333", screen);

            phone.Do("tap Piazza Duomo", "tap circle_audio_on.png");
            Assert.Contains("circle_audio_on.png", phone.Do("tap circle_audio_off.png"));
            // Heard keeps what the phone showed, in order. The maps launch comes first, then the
            // audio start and stop. The stop is why the button turns back to circle_audio_on.png.
            Assert.Equal(new[] { "mappe: Duomo di Catanzaro a 38.9077,16.5937 (zoom 8)", "audio: in riproduzione " + phone.Url + "/media/audio/guida.wav",
                "audio: fermato " + phone.Url + "/media/audio/guida.wav" }, phone.Heard);
            screen = phone.Do("tap EVENTI CORRELATI", "tap Festa di San Vitaliano");
            Assert.Contains("=== Festa di San Vitaliano ===", screen);

            screen = phone.Do("tap 8", "swipe left");
            Assert.Contains("carousel 1/2", screen);
            Assert.Contains("images/chiesa.png", screen);
            Assert.Contains("FESTA DI SAN VITALIANO\n  Processione, messa solenne", phone.Do("tap exit.png", "tap LEGGI TUTTO"));

            screen = phone.Do("back", "back", "back", "scan poi:7", "tap circle_360.png");
            Assert.Contains("=== Il teatro romano a 360° ===\n", screen);
            Assert.Contains("images/panorama360.png", screen);

            // An event held at no listed place and without texts opens, and LEGGI TUTTO opens nothing.
            var party = phone.Store.Events.Single(e => e["id"].ToString() == "107").AsObject();
            party.Remove("poi_id");
            party.Remove("contents");
            screen = phone.Do("back", "back", "scan event:107", "tap LEGGI TUTTO");
            Assert.Contains("=== Notte bianca al Lido ===", screen);
            // No "(working...)" left means LEGGI TUTTO did not start a load that never ends.
            Assert.DoesNotContain("(working...)", screen);
        }

        [Fact]
        public void Reviews_are_read_opened_and_mine_written_after_signing_in_then_edited()
        {
            using var phone = new PhoneSession();
            var screen = phone.Do("tab QR-Code", "scan poi:2", "tap L'OPINIONE");
            // Place 2 has five reviews.
            Assert.Equal(5, Rows(screen));
            screen = phone.Do("tap Chiara E.");
            Assert.Contains("=== ExtendedReviewPage ===\n", screen);
            Assert.Contains("Chiara E.\n  ★★★★☆\n  Ottima la mostra temporanea, peccato per i pochi cartelli in inglese.", screen);

            screen = phone.Do("back", "back", "scan poi:4", "tap L'OPINIONE", "tap Lascia");
            Assert.Contains("Non ci sono recensioni", screen);
            screen = phone.SignIn();
            // By the asserts below, star is the second of the five stars. Tapping star + 2 gives
            // four stars, star + 3 is the fifth star, and star + 4 is the text box.
            var star = PhoneSession.Number(screen, "☆");
            phone.Do("tap " + (star + 2), "type " + (star + 4) + " Panorama sulla valle");
            screen = phone.Do("tap Invia la recensione");
            Assert.Contains("row:\n    Mario R.\n    ★★★★☆\n    Panorama sulla valle", screen);
            Assert.DoesNotContain("Non ci sono recensioni", screen);

            screen = phone.Do("tap Lascia");
            // Reopening the form shows the user's own review, ready to edit.
            Assert.Contains("entry \"\" = \"Panorama sulla valle\"", screen);
            Assert.Contains("★\n  [" + (star + 3) + "] ☆", screen);
        }

        [Fact]
        public void Inner_structure_goes_down_to_an_artefact_with_descriptions_and_slider()
        {
            using var phone = new PhoneSession();
            var screen = phone.Do("tab QR-Code", "scan poi:2", "tap VISITA", "tap MOSTRA TUTTO");
            Assert.Contains("=== MARCA - Museo delle Arti di Catanzaro ===", screen);
            Assert.Contains("pinacoteca provinciale con opere di Mattia Preti", screen);
            screen = phone.Do("back", "tap 4", "swipe right");
            Assert.Contains("=== SliderPage ===", screen);
            Assert.Contains("carousel 1/2", screen);

            phone.Do("tap exit.png", "tap EDIFICI", "tap Palazzo del MARCA", "tap PIANI", "tap Piano terra", "tap SALE");
            screen = phone.Do("tap Sala delle collezioni archeologiche", "tap VETRINE");
            Assert.Contains("Vetrina delle monete", screen);
            screen = phone.Do("tap Vetrina dei bronzi", "tap REPERTI", "tap Elmo corinzio");
            Assert.Contains("Elmo corinzio\n  Elmo in bronzo di tipo corinzio, VI secolo a.C.", screen);
            screen = phone.Do("back", "back");
            Assert.Contains("Sala del museo: Sala delle collezioni archeologiche.", screen);
            // Two backs from the artefact land on the room page with its loading finished.
            Assert.DoesNotContain("(working...)", screen);
        }

        [Fact]
        public void Indoor_route_from_start_room_to_goal_room_and_its_error_when_the_service_is_down()
        {
            using var phone = new PhoneSession();
            phone.Do("tab QR-Code", "scan poi:2", "tap VISITA", "tap circle_itinerary_indoor.png", "tap Palazzo del MARCA", "tap Piano terra");
            Assert.Contains("Seleziona la stanza di destinazione", phone.Do("tap Ingresso e biglietteria"));
            Assert.Contains("Dove vuoi andare", phone.Do("answer OK", "tap Primo piano"));
            Assert.Contains("Ok, ottieni il percoraso da seguire", phone.Do("tap Sala arte contemporanea"));
            var screen = phone.Do("answer OK");
            Assert.Contains("Segui il percorso", screen);
            // The route is taken from the indented lines after "Segui il percorso", skipping the
            // image lines. The stops are listed from the start room to the goal room.
            Assert.Equal(new[] { "Ingresso e biglietteria", "Scala principale (piano terra)", "Scala principale (primo piano)", "Pinacoteca", "Sala Mattia Preti", "Sala arte contemporanea" },
                screen.Split('\n').SkipWhile(l => !l.Contains("Segui il percorso")).Where(l => l.StartsWith("    ") && !l.Contains("image ")).Select(l => l.Trim()));

            // This points the route service at an address with no server, so the next request
            // fails.
            Utils.StaticParameters.ITACA_BASE_URL = "http://127.0.0.1:9";
            phone.Do("tap exit.png", "tap Sala arte contemporanea");
            Assert.Contains("Servizio non disponibile", phone.Do("answer OK"));
            // After the error the app goes back to the QR-Code tab.
            Assert.Contains("=== QR-Code ===", phone.Do("answer OK"));
            Assert.Contains("Palazzo del MARCA", phone.Do("scan poi:2", "tap Percorso interno"));
        }

        [Fact]
        public void Itinerary_made_from_favourites_is_saved_to_the_bag_followed_reviewed_and_deleted()
        {
            using var phone = new PhoneSession();
            // Signed out, the bag tab shows the login form. Annulla gives an alert instead of
            // opening the bag.
            Assert.Contains("Non puoi visualizzare la pagina se non hai effettuato il login", phone.Do("tab Valigia", "tap Annulla"));
            phone.Do("answer OK", "tab Valigia");
            Assert.Contains("=== VALIGIA ===", phone.SignIn());
            phone.Do("tab Esplora", "pan 3 38.91 16.59 5", "tap pin Ponte Bisantis", "tap circle_heart_empty.png");
            phone.Do("tap pin Complesso Monumentale", "tap circle_heart_empty.png", "tap pin Natale al San Giovanni", "tap circle_heart_empty.png");
            phone.Do("tap selected_heart.png", "tap Crea itinerario");
            phone.Do("type 1 Weekend", "pick 2 2027-07-01", "pick 3 2027-07-02", "tap CREA", "tap GIORNO 1");
            foreach (var stop in new[] { "Ponte Bisantis", "Complesso Monumentale" })
                phone.Do("tap AGGIUNGI TAPPA", "tap " + stop, "answer Aggiungi");
            // An event's detail opens on the same navigation stack.
            var screen = phone.Do("tap AGGIUNGI TAPPA", "tap Natale al San Giovanni", "answer Apri dettaglio", "tap selected_heart.png");
            Assert.Contains("4 QR-Code; back to: Natale al San Giovanni)", screen);
            // The event is added, then removed again, so only the two places remain.
            phone.Do("back", "back", "tap Natale al San Giovanni", "answer Aggiungi", "tap Natale al San Giovanni", "answer Rimuovi");
            // Removing Ponte Bisantis leaves one stop for day 1.
            Assert.Equal(1, Rows(phone.Do("tap Ponte Bisantis", "answer Rimuovi")));
            // Signed in on the bag's own form, the bag shows the saved itinerary at once.
            screen = phone.Do("tap SALVA");
            Assert.Contains("=== VALIGIA ===", screen);
            Assert.Contains("Weekend\n    2027-07-01\n    2027-07-02", screen);
            // The saved itinerary is also listed under ITINERARI.
            Assert.Contains("Weekend\n    2027-07-01\n    2027-07-02", phone.Do("tap ITINERARI"));

            screen = phone.Do("tap VALIGIA", "tap 5", "tap GIORNO 1");
            Assert.Equal(1, Rows(screen));
            Assert.Contains("Complesso Monumentale del San Giovanni", screen);
            phone.Do("tap Attiva", "tap 3");
            Assert.Contains("image \"apply.png\"", phone.Do("tap AGGIORNA"));
            // AGGIORNA writes the marked stop into the bag item's log with status 1.
            Assert.Contains("\"status\":1", phone.Store.BagItems.Single()["log"].ToString());

            screen = phone.Do("tap L'OPINIONE", "tap Lascia");
            var star = PhoneSession.Number(screen, "☆");
            screen = phone.Do("tap " + star, "type " + (star + 4) + " Da rifare", "tap Invia la recensione");
            Assert.Contains("Mario R.\n    ★★☆☆☆\n    Da rifare", screen);

            // Deleting asks for confirmation, and "Si" empties the list.
            Assert.Contains("Sei sicuro di voler eliminare?", phone.Do("back", "tap 4"));
            Assert.Equal(0, Rows(phone.Do("answer Si")));
        }

        [Fact]
        public void Tour_planned_from_favourites_is_saved_to_the_bag_then_activated_marked_and_uploaded()
        {
            using var phone = new PhoneSession();
            phone.Do("pan 3 38.91 16.59 5", "tap LISTA", "tap 4", "tap 6", "tap 8", "back", "tap selected_heart.png", "tap Pianifica la visita");
            // The tour ends the next day earlier in the day than it starts; CREA waits for the start and end places.
            Assert.Contains("button \"CREA\" (disabled)", phone.Do("type 1 Due giorni", "pick 2 2027-07-01", "pick 3 17:00", "pick 4 2027-07-02", "pick 5 12:00"));
            // The two map picks set the start place and the end place, which enables CREA.
            var screen = phone.Do("map 6 38.9077 16.5937", "map 6 38.9098 16.5877", "tap CREA", "tap GIORNO 1", "tap GIORNO 2");
            Assert.Contains("=== VISITA PIANIFICATA : Due giorni ===", screen);
            // The first visit starts at 17:00, the start time picked, and lasts 40 minutes on day
            // 1.
            Assert.True(Before(screen, "Duomo di Catanzaro\n    17:00 - 17:40", "GIORNO 2 - 02/07/2027"));
            // A stop's Visita opens the place on the same navigation stack.
            Assert.Contains("4 QR-Code; back to: Duomo di Catanzaro)", phone.Do("tap 3", "tap selected_heart.png"));
            phone.Do("back", "back", "tap SALVA IN VALIGIA");
            // SignIn lands on the bag, which already holds the saved tour.
            Assert.Contains("Due giorni\n    01/07/2027 17:00\n    02/07/2027 12:00", phone.SignIn());
            Assert.True(Before(phone.Do("tap 5", "tap GIORNO 2"), "GIORNO 2 - 02/07/2027", "MARCA - Museo delle Arti di Catanzaro"));

            screen = phone.Do("back", "tap 5", "tap Attiva", "tap GIORNO 1", "tap 3", "answer Contrassegna come visitato");
            Assert.Contains("Itinerario attivo", screen);
            Assert.Contains("GIORNO 1 - 01/07/2027", screen);
            Assert.Contains("image \"apply.png\"\n    Duomo di Catanzaro", screen);
            phone.Do("tap AGGIORNA");
            // The log records the stop as visited, with its day and its place in the day's order.
            Assert.Contains("\"status\":1,\"day_number\":1,\"sequence\":1", phone.Store.BagItems.Single()["log"].ToString());
            // Marking the same stop again takes its mark away.
            Assert.DoesNotContain("apply.png", phone.Do("tap 3", "answer Contrassegna come visitato"));

            screen = phone.Do("tap 4", "back");
            // After returning there is exactly one "Itinerario attivo" line.
            Assert.Single(screen.Split('\n'), l => l.Trim() == "Itinerario attivo");
            Assert.Contains("Itinerario non attivo", phone.Do("tap Disattiva"));
            // Disattiva also reaches the server: activation_status goes back to 0.
            Assert.Equal("0", phone.Store.BagItems.Single()["activation_status"].ToString());

            // The new plan is made again from the favourites: with the last one taken away it has no visits.
            phone.Do("tab Esplora", "tap GIORNO 1", "tap Duomo di Catanzaro", "tap circle_heart_full.png", "back");
            Assert.Contains("Nessuna visita pianificata", phone.Do("tap GIORNO 1", "tap MARCA", "tap circle_heart_full.png", "back"));
        }

        [Fact]
        public void Profile_refuses_bad_sign_ins_registers_edits_changes_the_photo_and_signs_out()
        {
            using var phone = new PhoneSession();
            // Signing in with empty fields fails.
            Assert.Contains("Login fallito", phone.Do("tab Profilo", "tap Entra"));
            Assert.Contains("Login fallito", phone.Do("answer ok", "type 1 mario.rossi@example.it", "type 2 sbagliata", "tap Entra"));
            Assert.Contains("Tutti i campi sono obbligatori.", phone.Do("answer ok", "tap Registrati", "tap 6"));
            phone.Do("answer OK", "type 1 Lucia", "type 2 Verdi", "type 3 lucia.verdi@example.it", "type 4 segreta1", "type 5 segreta2");
            Assert.Contains("Le password non coincidono.", phone.Do("tap 6"));
            // This sends the registration to an address with no server. The URL is set back before
            // the retry.
            Utils.StaticParameters.BASE_URL = "http://127.0.0.1:9";
            var screen = phone.Do("answer OK", "type 5 segreta1", "tap 6");
            Assert.Contains("Servizio non disponibile", screen);
            // The failure leaves no loading box behind.
            Assert.DoesNotContain("(working...)", screen);
            Utils.StaticParameters.BASE_URL = phone.Url;
            Assert.Contains("Registrazione completata", phone.Do("answer OK", "tap 6"));
            phone.Do("answer OK", "tap Chiudi");
            // The server cannot give the profile: the sign-in fails and the user stays signed out.
            var categories = phone.Store.Data["categories"];
            phone.Store.Data.Remove("categories");
            Assert.Contains("Login fallito", phone.SignIn("lucia.verdi@example.it", "segreta1"));
            Assert.DoesNotContain("Logout", phone.Do("answer ok"));
            phone.Store.Data["categories"] = categories;
            Assert.Contains("=== Benvenuto Lucia ===", phone.SignIn("lucia.verdi@example.it", "segreta1"));

            phone.Do("type 2 Luciana", "tap CHI VIAGGIA CON TE", "tap 6", "tap COSA PREFERISCI VISITARE", "check 13", "tap COME PREFERISCI MUOVERTI", "check 30");
            Assert.Contains("Il tuo profilo è stato modificato correttamente.", phone.Do("tap SALVA MODIFICHE"));
            var user = phone.Store.Users.Last();
            Assert.Equal(("Luciana", "2"), (user["name"].ToString(), user["preferences"]["adults"].ToString()));
            Assert.Equal(("[1]", "[1]"), (user["preferences"]["favourite_categories"].ToJsonString(), user["preferences"]["favourite_transport"].ToJsonString()));

            var photo = System.IO.Path.GetTempFileName();
            // The bytes are the JPEG start and end markers. The server must keep them unchanged.
            System.IO.File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            phone.Do("answer ok", "tap Modifica foto");
            Assert.Contains("Immagine caricata correttamente.", phone.Do("photo " + photo));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, phone.Store.Avatars.Values.Single());
            System.IO.File.Delete(photo);

            Assert.Contains("Vuoi veramente uscire?", phone.Do("answer ok", "tap Logout"));
            Assert.Contains("=== Login ===", phone.Do("answer Si"));
            // After signing out, Mario's profile shows the default picture, since the photo was
            // uploaded for Lucia.
            Assert.Contains("=== Benvenuto Mario ===\n  (tabs: 1 Esplora | 2 Valigia | *3 Profilo | 4 QR-Code)\n  image \"user_images.png\"", phone.SignIn());
        }

        [Fact]
        public void Scanned_codes_open_a_detail_and_totems_that_are_connected_freed_and_taken_by_others_live()
        {
            using var phone = new PhoneSession();
            Assert.Contains("=== Mostra: Rotella e il Novecento ===", phone.Do("tab QR-Code", "scan event:101"));
            Assert.Contains("Non puoi connetterti al totem se non hai effettuato il login", phone.Do("back", "scan totem:3"));
            phone.Do("answer OK", "tab Profilo");
            phone.SignIn();
            // A code of no totem, or a totems node that does not answer, leaves a page without buttons.
            Assert.DoesNotContain("Connetti", phone.Do("tab QR-Code", "scan totem:99"));
            // The trailing slash matches the form used when the URL is restored.
            Utils.StaticParameters.FIREBASE_URL = "http://127.0.0.1:9/";
            Assert.DoesNotContain("Connetti", phone.Do("back", "scan totem:1"));
            Utils.StaticParameters.FIREBASE_URL = phone.Url + "/";
            var screen = phone.Do("back", "scan totem:1");
            Assert.Contains("Totem ingresso MARCA\n  Non connesso", screen);
            phone.Do("tap Connetti");
            // Waiting 1500 ms outlasts the stub's one-second poll, so the totem's new state has
            // arrived.
            Assert.Contains("Connesso\n  Segui le indicazioni sullo schermo del totem\n  [1] button \"Disconnetti\"", phone.After(1500));
            Assert.Equal("1", phone.Store.Totems["totem1"]["id_player"].ToString());
            phone.Do("tap Disconnetti");
            Assert.Contains("Non connesso\n  Connettiti al totem per iniziare l'esperienza\n  [1] button \"Connetti\"", phone.After(1500));

            Assert.Contains("Connetti", phone.Do("back", "scan totem:2"));
            // Another client writes the totem node directly, as a second visitor taking it.
            using (var other = new System.Net.Http.HttpClient())
                other.PutAsync(phone.Url + "/totems/totem2.json", new System.Net.Http.StringContent(
                    "{\"id\":2,\"id_player\":4,\"name\":\"Totem Pinacoteca\",\"status\":1,\"id_poi\":2,\"type\":\"POI\"}")).Result.EnsureSuccessStatusCode();
            // The screen must change from the server alone, with no tap, within one poll.
            screen = phone.After(1500);
            Assert.Contains("Il totem è in uso da un altro visitatore", screen);
            Assert.DoesNotContain("Connetti\"", screen);
        }

        [Fact]
        public void Usage_log_goes_to_the_server_after_five_closed_detail_pages_and_at_sign_out()
        {
            using var phone = new PhoneSession();
            phone.Do("tab QR-Code", "scan poi:1", "back", "scan event:103", "back", "scan poi:2", "tap VISITA", "tap REPERTI", "tap Busto marmoreo");
            // Until the three backs below, fewer than five actions exist and nothing is sent.
            Assert.Empty(phone.Store.Logs);
            phone.Do("back", "back", "back");
            var sent = phone.Store.Logs.Single()["content"]["actions"].AsArray();
            Assert.Equal(new[] { "POI 1", "EVENT 103", "ARTEFACT 9", "POI 2", "POI 2" }, sent.Select(a => a["type"] + " " + a["id_object"]));

            phone.Do("scan poi:5", "back", "tab Profilo");
            phone.SignIn();
            phone.Do("tap Logout", "answer Si");
            var last = phone.Store.Logs.Last();
            // Signing out sends the one pending action, with the user's id 1.
            Assert.Equal(2, phone.Store.Logs.Count);
            Assert.Equal("1", last["id_user"].ToString());
            Assert.Equal("POI 5", last["content"]["actions"].AsArray().Select(a => a["type"] + " " + a["id_object"]).Single());

            // A batch that fails to go (here on leaving for another tab) leaves no loading box and
            // goes with the next closed page.
            phone.Do("tab QR-Code", "scan poi:1", "back", "scan poi:3", "back", "scan poi:4", "back", "scan event:103", "back", "scan poi:2", "tap VISITA", "tap REPERTI", "tap Busto marmoreo");
            var server = Utils.StaticParameters.BASE_URL;
            // The server is unreachable only between the tab switch and the first back, so that
            // back's batch fails.
            Utils.StaticParameters.BASE_URL = "http://127.0.0.1:9";
            Assert.DoesNotContain("(working...)", phone.Do("tab Profilo", "tab QR-Code"));
            phone.Do("back");
            Utils.StaticParameters.BASE_URL = server;
            phone.Do("back");
            // The failed batch leads the next one. Take(5) checks only those five actions, because
            // more follow them.
            Assert.Equal(new[] { "POI 1", "POI 3", "POI 4", "EVENT 103", "ARTEFACT 9" }, phone.Store.Logs.Last()["content"]["actions"].AsArray().Select(a => a["type"] + " " + a["id_object"]).Take(5));
        }

        /// <summary>
        /// A row shows on screen as a line ending in "] row:".
        /// </summary>
        private static int Rows(string screen) => screen.Split('\n').Count(l => l.EndsWith("] row:"));

        /// <summary>
        /// Both texts must appear. A missing second gives -1, and the comparison then fails.
        /// </summary>
        private static bool Before(string screen, string first, string second) =>
            screen.IndexOf(first, System.StringComparison.Ordinal) >= 0 && screen.IndexOf(first, System.StringComparison.Ordinal) < screen.IndexOf(second, System.StringComparison.Ordinal);
    }
}
