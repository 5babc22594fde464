/*
 * Loads the detail of one element, chosen by a type and an id, from CaltezaAPI and exposes it as
 * bindable properties for a StructureBasePage. These cover the media, texts taken from the first
 * content entry, and up to two accordion sections of child elements. The constructor builds both
 * commands and then starts one async void fetch, so the properties are filled and announced after
 * construction returns. Each fetch copies the media, hands the contents to setContent, and then
 * fills childrenFirst with direct children and childrenSecond with artefacts.
 */
using CalteZa.Models;
using CalteZa.Views;
using MediaManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using CalteZa.Utils;
using MediaManager.Media;
using System.Windows.Input;
using CalteZa.Helper;

namespace CalteZa.ViewModel
{
    public class StructureBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// The itinerary command pushes onto currentPage's Navigation. buildings is set only by
        /// getPoi, and only for a POI with adjacency, and it is handed to the pushed list.
        /// </summary>
        StructureBasePage currentPage;
        List<Building> buildings;
        /// <summary>
        /// Length limit passed to Helper.Truncate when the short description has to be cut from the
        /// full description.
        /// </summary>
        private const int MaxLength = 150;

        #region Model
        public FileSource icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(icon));
            }
        }

        public FileSource cover
        {
            get => _cover;
            set
            {
                _cover = value;
                OnPropertyChanged(nameof(cover));
            }
        }

        public List<FileSource> images
        {
            get => _images;
            set
            {
                _images = value;
                OnPropertyChanged(nameof(images));
            }
        }

        public List<Content> contents
        {
            get => _contents;
            set
            {
                _contents = value;
                OnPropertyChanged(nameof(contents));
            }
        }



        public ObservableCollection<object> childrenFirst
        {
            get => _childrenFirst;
            set
            {
                _childrenFirst = value;
                OnPropertyChanged(nameof(childrenFirst));
            }
        }

        public ObservableCollection<object> childrenSecond
        {
            get => _childrenSecond;
            set
            {
                _childrenSecond = value;
                OnPropertyChanged(nameof(childrenSecond));
            }
        }

        public string shortDescription
        {
            get => _shortDescription;
            set
            {
                _shortDescription = value;
                OnPropertyChanged(nameof(shortDescription));
            }
        }

        public string description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(description));
            }
        }

        public string title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(title));
            }
        }

        public bool isVisibleReadMore
        {
            get => _isVisibleReadMore;
            set
            {
                _isVisibleReadMore = value;
                OnPropertyChanged(nameof(isVisibleReadMore));
            }
        }

        #endregion



        #region Control/selection

        public ICommand openItineraryIndoor { get; set; }
        public ICommand openAudio { get; set; }
        public bool isVisibileAudioButton { 
            get => _isVisibileAudioButton;
            set
            {
                _isVisibileAudioButton = value;
                OnPropertyChanged(nameof(isVisibileAudioButton));
            }
        }
        public string iconAudioButton
        {
            get => _iconAudioButton;
            set
            {
                _iconAudioButton = value;
                OnPropertyChanged(nameof(iconAudioButton));
            }
        }
        public bool isVisibileItineraryButton
        {
            get => _isVisibileItineraryButton;
            set
            {
                _isVisibileItineraryButton = value;
                OnPropertyChanged(nameof(isVisibileItineraryButton));
            }
        }

        public string firstTitleAccordion
        {
            get => _firstTitleAccordion;
            set
            {
                _firstTitleAccordion = value;
                OnPropertyChanged(nameof(firstTitleAccordion));
            }
        }

        public string secondTitleAccordion
        {
            get => _secondTitleAccordion;
            set
            {
                _secondTitleAccordion = value;
                OnPropertyChanged(nameof(secondTitleAccordion));
            }
        }
        public bool isVisibleFirstAccordion
        {
            get => _isVisibleFirstAccordion;
            set
            {
                _isVisibleFirstAccordion = value;
                OnPropertyChanged(nameof(isVisibleFirstAccordion));
            }
        }

        public bool isVisibleSecondAccordion
        {
            get => _isVisibleSecondAccordion;
            set
            {
                _isVisibleSecondAccordion = value;
                OnPropertyChanged(nameof(isVisibleSecondAccordion));
            }
        }
        #endregion

        FileSource _icon;
        FileSource _cover;
        List<FileSource> _images;
        List<Content> _contents;
        ObservableCollection<object> _childrenFirst;
        ObservableCollection<object> _childrenSecond;
        string _shortDescription;
        string _description;
        string _title;
        bool _isVisibleReadMore;
        string urlAudio;
        bool _isVisibileAudioButton;
        string _iconAudioButton;
        bool _isVisibileItineraryButton;
        string _firstTitleAccordion;
        string _secondTitleAccordion;
        bool _isVisibleFirstAccordion;
        bool _isVisibleSecondAccordion;

        /// <summary>
        /// Commands are built first and every flag starts false, so the audio, itinerary and
        /// read-more controls stay hidden until a fetch turns them on. The fetch is started but not
        /// awaited, so the constructor returns at once and the properties are set later. EVENT and
        /// any unlisted type fetch nothing, so every property keeps its default.
        /// </summary>
        public StructureBaseViewModel(CaltezaType type, int id, StructureBasePage basePage)
        {
            setCommandItineraryIndoor();
            setCommandAudio();
            isVisibleReadMore = false;
            isVisibileAudioButton = false;
            isVisibileItineraryButton = false;
           
            
            currentPage = basePage;
            switch (type)
            {
                case CaltezaType.POI:
                    getPoi(id);
                    break;
                case CaltezaType.BUILDING:
                    getBuilding(id);
                    break;
                case CaltezaType.FLOOR:
                    getFloor(id);
                    break;
                case CaltezaType.ROOM:
                    getRoom(id);
                    break;
                case CaltezaType.SHOWCASE:
                    getShowCase(id);
                    break;
                case CaltezaType.ARTEFACT:
                    getArtefact(id);
                    break;
                case CaltezaType.EVENT:
                    break;
                default:
                    break;
            }

        }


        /// <summary>
        /// Each fetch follows the same order: media and contents, then setContent, then the
        /// accordion sections. A section is shown only when its list is non-null and non-empty.
        /// </summary>
        async void getPoi(int id) { 
            Poi poi = await CaltezaAPI.GetPoiDetail(id);
            contents = poi.contents;
            images = poi.images;
            cover = poi.cover;
            icon = poi.icon;
            
            setContent(poi.contents);
            // Buildings fill the first section. They are kept for the itinerary command only when
            // hasAdjacency is true, which is also the only case that shows the itinerary button.
            if (poi.buildings != null && poi.buildings.Count > 0)
            {
                firstTitleAccordion = "EDIFICI";
                isVisibleFirstAccordion = true;
                if (poi.hasAdjacency()) {
                    isVisibileItineraryButton = true;
                    buildings = poi.buildings;
                }
                    
                
                // A new collection is assigned through the property, which raises its change
                // notice, and is then filled. ObservableCollection raises its own notice for each
                // added item, so the view sees the whole list.
                childrenFirst = new ObservableCollection<object>();
                foreach (Building b in poi.buildings)
                {
                    childrenFirst.Add(b);
                }
            }
            // cho entries are artefacts and go to the second section for every element type that
            // has them.
            if (poi.cho != null && poi.cho.Count > 0)
            {
                secondTitleAccordion = "REPERTI";
                isVisibleSecondAccordion = true;
                childrenSecond = new ObservableCollection<object>();
                foreach (Artefact a in poi.cho)
                {
                    childrenSecond.Add(a);
                }
            }

        }

    
        /// <summary>
        /// A building has one section only, listing its floors.
        /// </summary>
        async void getBuilding(int id)
        {
            Building building = await CaltezaAPI.GetBuildingDetail(id);
            contents = building.contents;
            images = building.images;
            cover = building.cover;
            icon = building.icon;
            setContent(building.contents);
            if (building.floors != null && building.floors.Count > 0)
            {
                firstTitleAccordion = "PIANI";
                isVisibleFirstAccordion = true;
                childrenFirst = new ObservableCollection<object>();
                foreach (Floor f in building.floors)
                {
                    childrenFirst.Add(f);
                }
            }
        }

        /// <summary>
        /// A floor lists its rooms in the first section.
        /// </summary>
        async void getFloor(int id)
        {
            Floor floor = await CaltezaAPI.GetFloorDetail(id);
            contents = floor.contents;
            images = floor.images;
            cover = floor.cover;
            icon = floor.icon;
            setContent(floor.contents);
            if (floor.rooms != null && floor.rooms.Count > 0)
            {
                firstTitleAccordion = "SALE";
                isVisibleFirstAccordion = true;
                childrenFirst = new ObservableCollection<object>();
                foreach (Room r in floor.rooms)
                {
                    childrenFirst.Add(r);
                }
            }
            
        }

        /// <summary>
        /// A room can show both sections, with showcases first and artefacts second.
        /// </summary>
        async void getRoom(int id)
        {
            Room room = await CaltezaAPI.GetRoomDetail(id);
            contents = room.contents;
            images = room.images;
            cover = room.cover;
            icon = room.icon;
            setContent(room.contents);
            if (room.showcases != null && room.showcases.Count > 0)
            {
                firstTitleAccordion = "VETRINE";
                isVisibleFirstAccordion = true;
                childrenFirst = new ObservableCollection<object>();
                foreach (ShowCase s in room.showcases)
                {
                    childrenFirst.Add(s);
                }
            }
            if (room.cho != null && room.cho.Count > 0)
            {
                secondTitleAccordion = "REPERTI";
                isVisibleSecondAccordion = true;
                childrenSecond = new ObservableCollection<object>();
                foreach (Artefact a in room.cho)
                {
                    childrenSecond.Add(a);
                }
            }
        }

        /// <summary>
        /// A showcase fills only the second section, so the first stays hidden.
        /// </summary>
        async void getShowCase(int id)
        {
            ShowCase showCase = await CaltezaAPI.GetShowcaseDetail(id);
            contents = showCase.contents;
            images = showCase.images;
            cover = showCase.cover;
            icon = showCase.icon;
            setContent(showCase.contents);
            if (showCase.cho != null && showCase.cho.Count > 0)
            {
                secondTitleAccordion = "REPERTI";
                isVisibleSecondAccordion = true;
                childrenSecond = new ObservableCollection<object>();
                foreach (Artefact a in showCase.cho)
                {
                    childrenSecond.Add(a);
                }
            }
        }

        /// <summary>
        /// An artefact has no children, so only the media and setContent apply.
        /// </summary>
        async void getArtefact(int id)
        {
            Artefact artefact = await CaltezaAPI.GetArtefactDetail(id);
            contents = artefact.contents;
            images = artefact.images;
            cover = artefact.cover;
            icon = artefact.icon;
            setContent(artefact.contents);
        }

        /// <summary>
        /// The building list is read from the field when the button is tapped, and the button is
        /// shown only after getPoi has set that field.
        /// </summary>
        void setCommandItineraryIndoor()
        {
            openItineraryIndoor = new Command( async() => {
                await currentPage.Navigation.PushAsync(new StructureElementList<Building>(buildings, StructureElementType.BUILDING, true, null));
            });
        }
        /// <summary>
        /// Toggles the shared player. When it is playing, prepared or buffering, it stops and
        /// restores the icon setContent chose. Otherwise it plays urlAudio and switches to the
        /// other icon.
        /// </summary>
        void setCommandAudio()
        {
            openAudio = new Command(async () =>
            {
                if (CrossMediaManager.Current.IsPlaying() || CrossMediaManager.Current.IsPrepared() || CrossMediaManager.Current.IsBuffering())
                {
                    await CrossMediaManager.Current.Stop();
                    iconAudioButton = "circle_audio_on.png";
                }
                else { 
                    await CrossMediaManager.Current.Play(urlAudio);
                    iconAudioButton = "circle_audio_off.png";

                }
            });
        }

        /// <summary>
        /// Reads only the first content entry; null or empty contents leave the title, descriptions
        /// and audio button unchanged. Each call that finds audio also subscribes
        /// Current_MediaItemFinished to the shared player's finish event.
        /// </summary>
        void setContent(List<Content> contents) { 
            if(contents != null && contents.Count > 0)
            {
                if (contents[0].audio != null)
                {
                    iconAudioButton = "circle_audio_on.png";
                    urlAudio = contents[0].audio.path;
                    isVisibileAudioButton = true;
                    CrossMediaManager.Current.MediaItemFinished += Current_MediaItemFinished;
                }
                // A blank or missing title falls back to a fixed placeholder, so the header is
                // never left null once contents exist.
                if (!String.IsNullOrEmpty(contents[0].title))
                {
                    title = contents[0].title;
                }
                else
                {
                    title = "No title";
                }

                // The short text comes from short_description if present. Otherwise it is the
                // description with HTML tags removed, cut by Helper.Truncate to MaxLength and
                // always followed by "...". Failing both, it is a placeholder and read-more is
                // hidden. So an empty short_description with a 400-character description yields
                // the stripped text truncated against 150, plus the ellipsis, with read-more
                // shown.
                if (!String.IsNullOrEmpty(contents[0].short_description))
                {
                    shortDescription = contents[0].short_description;
                    isVisibleReadMore = true;
                }
                else if(!String.IsNullOrEmpty(contents[0].description))
                {
                    isVisibleReadMore = true;
                    shortDescription = Helper.Helper.Truncate(LayoutHelper.removeHtmlTag(contents[0].description), MaxLength) + "...";
                }
                else
                {
                    isVisibleReadMore = false;
                    shortDescription = "No description";
                }

                // The full description is the stripped description whenever one exists, whichever
                // branch filled shortDescription.
                if (!String.IsNullOrEmpty(contents[0].description))
                {
                    description = LayoutHelper.removeHtmlTag(contents[0].description);
                }
                else
                {
                    description = "No description";
                }
                

            }
        }

        /// <summary>
        /// When playback ends, the icon returns to the one the stop branch of openAudio also sets.
        /// </summary>
        private void Current_MediaItemFinished(object sender, MediaItemEventArgs e)
        {
            iconAudioButton = "circle_audio_on.png";
        }
    }
}
