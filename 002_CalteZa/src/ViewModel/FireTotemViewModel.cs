using Firebase.Database;
using Firebase.Database.Query;
using CalteZa.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    /// <summary>
    /// Keeps one totem in sync with the "totems" node and decides which button shows. A totem is
    /// free when status is 0 and id_player is -1. It is held when status is 1 and id_player is the
    /// holder's user id.
    /// </summary>
    public class FireTotemViewModel : BaseViewModel
    {   
        private string totemKey; 
        
        /*
         * ogni totem possiede in totalità il questo campo :
         * visibilità del bottone di connessione e quello di disconnessione
         * i due messaggi di stato ,
         * quello per il giocatore e quello per la connessione
         */
        private bool _btnConnectionVisibility;
        public bool btnConnectionVisibility
        {
            get
            {
                return _btnConnectionVisibility;
            }
            set
            {
                _btnConnectionVisibility = value;
                OnPropertyChanged("btnConnectionVisibility");
            }
        }

        private bool _btnDisconnectionVisibility;
        public bool btnDisconnectionVisibility
        {
            get
            {
                return _btnDisconnectionVisibility;
            }
            set
            {
                _btnDisconnectionVisibility = value;
                OnPropertyChanged("btnDisconnectionVisibility");
            }
        }

        private string _message;
        public string message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("message");
            }
        }

        private string _connectionMessage;
        public string connectionMessage
        {
            get
            {
                return _connectionMessage;
            }
            set
            {
                _connectionMessage = value;
                OnPropertyChanged("connectionMessage");
            }
        }

        //Campo per disporre i comandi,
        public ICommand connectTotem { get; set; }
        public ICommand disconnectTotem { get; set; }

        /*
         * Questo campo status assegna il valore allo stato del totem,
         * deve passare il tipo ((connesso -> permette la connessione)
         *                      (sconesso-> totem disabilitato non mostrare il bottone di connessione
         *                      (qualcunaltro-> totem disabilitato non mostrare il bottone di connessione
         */
        private FTotem _totem;
        public FTotem totem
        {
            get
            {
                return _totem;
            }
            set
            {
                _totem = value;
                OnPropertyChanged("totem");
            }
        }
        //utilizzata per assegnare il valore dell'utente permettendo l'accesso e diniego ad alcune funzionalità
        private ApplicationModel _applicationModel;
        public ApplicationModel applicationModel
        {
            get
            {
                return _applicationModel;
            }
            set
            {
                _applicationModel = value;
                OnPropertyChanged("applicationModel");
            }
        }

        private FirebaseClient firebase;
        private IDisposable subscription;
        private bool observing = true;

        /*
         * viene chiamata per connesssione al totem durante il cambio di stato 
         */
        private void setConnectionCommand()
        {
            connectTotem = new Command(async () =>
            {
                if (totem.status == 0 && totem.id_player == -1)
                {
                    try
                    {
                        // The button is hidden before the write, so a second tap cannot send it
                        // again. It comes back only on failure; on success the listener update
                        // sets the buttons.
                        btnConnectionVisibility = false;
                        // PutAsync replaces the whole node, so every field is copied. Status 1
                        // together with the current user's id claims the totem.
                        await firebase.Child("totems").Child(totem.Key).PutAsync(new FTotem()
                        {
                            id = totem.id,
                            id_player = applicationModel.me.user_data.id,
                            name = totem.name,
                            status = 1,
                            id_poi = totem.id_poi,
                            type = totem.type
                        });
                    }
                    catch (Exception e)
                    {
                        btnConnectionVisibility = true;
                        Console.WriteLine(e.Message);
                    }
                }
            });
        }

        private void setDisconnectionCommand()
        {
            disconnectTotem = new Command(async () =>
            {
                // Only the user who holds the totem can release it.
                if (totem.status == 1 && totem.id_player == applicationModel.me.user_data.id)
                {
                    try
                    {
                        btnDisconnectionVisibility = false;
                        // Writes the free state back: status 0 and id_player -1.
                        await firebase.Child("totems").Child(totem.Key).PutAsync(new FTotem()
                        {
                           id = totem.id,
                            id_player = -1,
                            name = totem.name,
                            status = 0,
                            id_poi = totem.id_poi,
                            type = totem.type
                        });
                    }
                    catch (Exception e)
                    {
                        btnDisconnectionVisibility = true;
                        Console.WriteLine(e.Message);
                    }
                }
            });
        }

        /*
         * questa funzione innesca il listener del fireBase, 
         * effettua l'update del totem e controlla il suo stato, stabilendo i bottoni da mostrare 
         */
        private void setObservableField()
        {
            subscription = firebase.Child("totems").AsObservable<FTotem>().Subscribe((d) =>
            {
                // The stream carries events for every totem; only the one with this key is kept,
                // and a deletion, which carries no object, leaves the last state shown.
                if (d.Key == totem.Key && d.Object != null)
                {
                    totem = d.Object;
                    // The key is not part of the stored object, so it is copied from the event.
                    totem.Key = d.Key;
                    setStatus();
                }
            });
        }

        /*
         * la pagina smette di ascoltare il totem quando scompare e riprende quando ricompare
         */
        public void stopObserving()
        {
            observing = false;
            subscription?.Dispose();
            subscription = null;
        }

        public void startObserving()
        {
            observing = true;
            if (totem != null && subscription == null)
                setObservableField();
        }


        /*
         * il costruttore viene chiamato per istanziare le collection, 
         * invocare la funzione che comunica con fireBase,  e per impostare i comandi connetti e 
         * disconetti
         */
        public FireTotemViewModel(int id_totem)
        {
            applicationModel = ((App)App.Current).applicationModel;

            firebase = new FirebaseClient(Utils.StaticParameters.FIREBASE_URL);
            setConnectionCommand();
            setDisconnectionCommand();

            // getTotem is async void, so the constructor returns before the totem is loaded, and
            // totem stays null until then.
            getTotem(id_totem);

        }

        /*
         * funzione che ritorna una lista di totem ci firebase , 
         * questa funzione viene invocata dal metodo getTotem , per mostrare 
         * il totem visualizzato dall utente
         */
        private async System.Threading.Tasks.Task<List<FTotem>> GetAllTotems()
        {
            // Downloads the whole totems node once. Key keeps the database key, which the writes
            // and the listener use.
            return (await firebase
                .Child("totems")
                .OnceAsync<FTotem>()).Select(item => new FTotem
                {
                    name = item.Object.name,
                    id = item.Object.id,
                    id_player = item.Object.id_player,
                    id_poi = item.Object.id_poi,
                    type = item.Object.type,
                    status = item.Object.status,
                    Key = item.Key

                }).ToList();
        }

        /*
         * funzione chiamata quando il view model viene avviato
         * assegna il valore della lista scaricata dal cloud a un totem ,
         * chiama la funzione per ottenere lo stato del totem,
         */
        private async void getTotem(int id_totem)
        {
            List<FTotem> list;
            try
            {
                list = await GetAllTotems();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            // FirstOrDefault gives null when no totem has this id: there is nothing to show.
            totem = list.Where(a => a.id == id_totem).FirstOrDefault();
            if (totem == null)
                return;

            // The status is set before subscribing. The listener compares against totem.Key, so
            // totem must already be loaded; a page already left subscribes when it shows again.
            setStatus();
            if (observing)
                setObservableField();
        }

        /*
         * funzione utilizzato per vedere se i bottoni sono da mostrare e 
         * i messagi inseriti rappresentano fedelmente lo stato
         */
        private void setStatus()
        {

            //Se il totem è libero mostro il bottone di connessione
            //Entro in questo blocco se il totem è libero e mostro il bottone di connessione
            if (totem.status == 0 && totem.id_player == -1)
            {
                // The three checks are separate ifs, and a later match overrides an earlier one. A
                // state that matches none, such as status 0 with the current user's id, leaves
                // buttons and messages unchanged.
                btnConnectionVisibility = true;
                btnDisconnectionVisibility = false;
                connectionMessage = AppResources.TOTEM_DISCONNECTED;
                message = AppResources.TOTEM_CREATE_CONNECTION;
            }
            //Se il stato è modificato e l'utente collegato è da un altra persona 
            //Entro in questo blocco se il totem è utilizzato da un altra persona ,
            //mostro il messaggio di totem occupato e tolgo i bottoni di connessione
            if (totem.status == 1 && totem.id_player != applicationModel.me.user_data.id || (totem.id_player!=-1 && totem.id_player != applicationModel.me.user_data.id))
            {
                // && binds tighter than ||. This block matches any totem held by another user,
                // including one with status 0 whose id_player belongs to someone else.
                btnConnectionVisibility = false;
                btnDisconnectionVisibility = false;
                connectionMessage = AppResources.TOTEM_DISCONNECTED;
                message = AppResources.TOTEM_IS_BUSY;
            }

            //se lo stato è occupato e l'utente collegato è l'utente effettivo
            //Entro in questo blocco se il totem è occupato dall'utente che sta eseguendo ,
            //tolgo il bottone di connessione e metto il bottone di disconessioe
            if (totem.status == 1 && totem.id_player == applicationModel.me.user_data.id)
            {
                // For example, status 1 with id_player 7, seen by user 7, shows only the
                // disconnect button.
                btnConnectionVisibility = false;
                btnDisconnectionVisibility = true;
                connectionMessage = AppResources.TOTEM_CONNECTED;
                message = AppResources.TOTEM_MESSAGE_EXPERIENCE;
            }


        }
    }
}
