/*
 * Builds the desktop menu and handles taps on it. GetMenuItems asks the CMS service for either the
 * public item set or the user's privileged set and caches each response. WrapMenuItemsIntoPages
 * then gives every item a localized title, sorts the items by Sequence and cuts them into MenuPage
 * objects of nine slots. MenuItemTapHandler reacts to a tap. It pushes a child-menu page when the
 * item has children, then reads the item's PageHandler string, "TypeName|arg|arg…". On iOS the
 * page is picked by a switch on the item's Name; on every other platform it is built by
 * reflection.
 */
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Request;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using Newtonsoft.Json;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Pages;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Base.Desktop;
using Weltevio.Xamarin.Base.Web;
using Weltevio.Xamarin.CRM;
using Weltevio.Xamarin.CRM.EmployeeRating;
using Weltevio.Xamarin.CRM.Facility;
using Weltevio.Xamarin.CRM.IssueTracking;
using Weltevio.Xamarin.CRM.News;
using Weltevio.Xamarin.Golzar.Mazar;
using Weltevio.Xamarin.ISGR;
using Weltevio.Xamarin.ISGR.Complaints;
using Weltevio.Xamarin.ISGR.MedicalCommission;
using Weltevio.Xamarin.Salary;
using Weltevio.Xamarin.Salary.EmployeeSalary;
using Weltevio.Xamarin.Salary.ISGRSalary;
using Weltevio.Xamarin.Salary.ShahedFund;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Desktop
{
    /// <summary>
    /// Holds up to nine menu items in fixed slots, Item1 to Item9, for a bound grid page.
    /// </summary>
    public class MenuPage
    {
        public MenuPage(List<MenuItemDTO> items, int pageSize)
        {
            // Slots fill only for a non-null, non-empty list no longer than pageSize; otherwise
            // all nine stay null. Example: 4 items fill Item1–Item4, but 12 items with pageSize 9
            // fill none.
            if (items != null && items.Any() && items.Count <= pageSize)
            {
                Item1 = items[0];
                if (items.Count > 1)
                    Item2 = items[1];
                if (items.Count > 2)
                    Item3 = items[2];
                if (items.Count > 3)
                    Item4 = items[3];
                if (items.Count > 4)
                    Item5 = items[4];
                if (items.Count > 5)
                    Item6 = items[5];
                if (items.Count > 6)
                    Item7 = items[6];
                if (items.Count > 7)
                    Item8 = items[7];
                if (items.Count > 8)
                    Item9 = items[8];
            }
        }
        public MenuItemDTO Item1 { get; set; }

        public MenuItemDTO Item2 { get; set; }

        public MenuItemDTO Item3 { get; set; }

        public MenuItemDTO Item4 { get; set; }

        public MenuItemDTO Item5 { get; set; }

        public MenuItemDTO Item6 { get; set; }

        public MenuItemDTO Item7 { get; set; }

        public MenuItemDTO Item8 { get; set; }

        public MenuItemDTO Item9 { get; set; }
    }

    public static class MenuHelper
    {
        /// <summary>
        /// Each response is cached after its first non-null result; the user's menu only until
        /// sign-out, so the next user gets their own.
        /// </summary>
        private static MenuItemResponse _publicMenuItems = null;
        private static MenuItemResponse _userMenuItems = null;

        /// <summary>
        /// Nine, matching the slots in MenuPage.
        /// </summary>
        public static int PageSize
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// If the call returns null, nothing is cached and the next call retries. Callers arriving
        /// before the first call finishes each send their own request. The request matches the
        /// user-menu request but has no authentication header.
        /// </summary>
        public static async Task<MenuItemResponse> GetPublicMenuItems()
        {
            return _publicMenuItems ??
                (_publicMenuItems = await HttpClientHelper.CallRest_WithoutAuthenticationHeader<GetMenuItemRequest, MenuItemResponse>(
                    nameof(CYRETIX.Weltevio.MiddleService.Contracts.ICmsMiddleService.GetPublicMenuItemsByClientVersion),
                    new GetMenuItemRequest
                    {
                        MenuId = 10019,
                        ClientVersion = Base.Common.Global.AppVersion.AppVersion
                    }));
        }

        /// <summary>
        /// Sends the same MenuId and app version as the public request, through the authenticated
        /// client, with Microsoft date format for JSON dates.
        /// </summary>
        public static async Task<MenuItemResponse> GetMenuItemsByUserPrivilege()
        {
            return _userMenuItems ??
                (_userMenuItems = await HttpClientHelper.CallRest<GetMenuItemRequest, MenuItemResponse>(
                    nameof(CYRETIX.Weltevio.MiddleService.Contracts.ICmsMiddleService.GetMenuItemsByClientVersion),
                    new GetMenuItemRequest
                    {
                        MenuId = 10019,
                        ClientVersion = Base.Common.Global.AppVersion.AppVersion
                    },
                    DateFormatHandling.MicrosoftDateFormat));
        }

        /// <summary>
        /// Returns an empty list on a null or error response or on missing or empty items.
        /// Otherwise it localizes, sorts and pages the items.
        /// </summary>
        public static List<MenuPage> WrapMenuItemsIntoPages(MenuItemResponse menuItemsResponse)
        {
            if (menuItemsResponse == null || menuItemsResponse.IsError || menuItemsResponse.MenuItems == null || !menuItemsResponse.MenuItems.Any())
            {
                return new List<MenuPage>();
            }
            return SplitToPages(LocalizeMenuItemsName(menuItemsResponse.MenuItems));
        }

        /// <summary>
        /// Sets Title in place on the given objects, which may belong to a cached response, and
        /// returns a new list. The title is the resource string keyed by Name in the shell's
        /// current culture; a missing key yields a null Title. OrderBy is stable, so items with
        /// equal Sequence keep their order.
        /// </summary>
        public static List<MenuItemDTO> LocalizeMenuItemsName(List<MenuItemDTO> menuItems)
        {
            var culture = new ShellService().GetCurrentCulture();
            menuItems.ForEach(mi =>
            {
                mi.Title = FieldsResource.ResourceManager.GetString(mi.Name, culture);
            });
            return menuItems.OrderBy(m => m.Sequence).ToList();
        }

        private static List<MenuPage> SplitToPages(List<MenuItemDTO> menuItems)
        {
            return CreateMenuPages(SplitMenuItemsToListsByPageSize(menuItems));
        }

        /// <summary>
        /// Every chunk is at most PageSize long, so the MenuPage constructor always fills its
        /// slots.
        /// </summary>
        private static List<MenuPage> CreateMenuPages(List<List<MenuItemDTO>> splitedMenuItems)
        {
            List<MenuPage> pages = new List<MenuPage>();
            if (splitedMenuItems.Any())
            {
                splitedMenuItems.ForEach(p =>
                {
                    pages.Add(new MenuPage(p, PageSize));
                });
            }
            return pages;
        }

        /// <summary>
        /// Steps through the list PageSize at a time, and the last chunk takes whatever remains.
        /// Example: 20 items give ranges (0,9), (9,9) and (18,2), so three lists of 9, 9 and 2
        /// items. An empty list gives no chunks.
        /// </summary>
        private static List<List<MenuItemDTO>> SplitMenuItemsToListsByPageSize(List<MenuItemDTO> menuItems)
        {
            var pagings = new List<List<MenuItemDTO>>();
            for (int i = 0; i < menuItems.Count; i = i + PageSize)
            {
                pagings.Add(menuItems.GetRange(i, Math.Min(PageSize, menuItems.Count - i)));
            }
            return pagings;
        }

        /// <summary>
        /// The logged-in state picks which cached menu is used; signed out, the user's cache is
        /// dropped.
        /// </summary>
        public static async Task<List<MenuPage>> GetMenuItems()
        {
            if (!Global.IsLoginSuccessful) _userMenuItems = null;
            // Each branch returns its cached response when one exists.
            var menuItems = Global.IsLoginSuccessful
                ? await GetMenuItemsByUserPrivilege()
                : await GetPublicMenuItems();

            return WrapMenuItemsIntoPages(menuItems);
        }

        /// <summary>
        /// Extension method on the calling view model. The parent check runs first and never
        /// returns early, so an item with children and a PageHandler pushes two pages. A null item
        /// passes the parent check and stops at the PageHandler test.
        /// </summary>
        public static async Task MenuItemTapHandler(this NavigationPageViewModelBase navigationPageViewModel, MenuItemDTO menuItem)
        {
            await HandleIfIsParentMenu(navigationPageViewModel, menuItem);

            if (string.IsNullOrEmpty(menuItem?.PageHandler))
            {
                return;
            }

            var pageHandlerTokens = menuItem.PageHandler.Split('|');
            // The resolved type is used only on the non-iOS path.
            var pageType = Type.GetType(pageHandlerTokens[0]);

            // Any platform other than iOS takes the reflection path.
            if (Device.RuntimePlatform == "iOS")
            {
                await HandleMenuItemTappedIn_iOS(navigationPageViewModel, menuItem, pageHandlerTokens);
            }
            else
            {
                await HandleMenuItemTappedIn_Android(navigationPageViewModel, pageHandlerTokens, pageType);
            }
        }

        /// <summary>
        /// Does nothing for a null item or one with no children.
        /// </summary>
        private static async Task HandleIfIsParentMenu(NavigationPageViewModelBase navigationPageViewModel, MenuItemDTO menuItem)
        {
            if (menuItem?.ChildMenuItems != null && menuItem.ChildMenuItems.Any())
            {
                // The child page holds one MenuPage, so it shows the first nine children.
                await navigationPageViewModel.PushAsync(
                    new ChildMenuDesktopPage(new MenuPage(
                        LocalizeMenuItemsName(menuItem.ChildMenuItems).Take(PageSize).ToList(), PageSize)));
            }
        }

        /// <summary>
        /// Builds the page by reflection from the PageHandler tokens. A single token means the
        /// parameterless constructor is used.
        /// </summary>
        private static async Task HandleMenuItemTappedIn_Android(NavigationPageViewModelBase navigationPageViewModel, string[] pageHandlerTokens, Type pageType)
        {
            if (pageHandlerTokens.Count() == 1)
            {
                await navigationPageViewModel.PushAsync(Activator.CreateInstance(pageType) as Page);
            }
            else
            {
                // Each argument starts as its own token text and is passed as a string.
                var parameterValues = pageHandlerTokens.Skip(1).Cast<object>().ToArray();
                var parameterTypes = new List<Type>();

                int i = 0;
                // A token that Type.GetType resolves becomes a fresh instance of that type and
                // adds that type to the signature. Example: "X.Page|Title|System.Object" looks up
                // a (string, object) constructor and calls it with "Title" and a new object. The
                // counter i keeps parameterValues in step with the tokens.
                foreach (var item in pageHandlerTokens.Skip(1))
                {
                    var type = Type.GetType(item);
                    if (type == null)
                        type = typeof(string);
                    else
                        parameterValues[i] = Activator.CreateInstance(type);
                    parameterTypes.Add(type);
                    i++;
                }

                // GetConstructor needs a constructor whose parameter types match the built list
                // exactly.
                var constructor = pageType.GetConstructor(parameterTypes.ToArray());
                await navigationPageViewModel.PushAsync(constructor.Invoke(parameterValues) as Page);
            }
        }

        /// <summary>
        /// Picks the page by the item's Name. Hospital and IssarWebSite pass tokens 1 and 2,
        /// ConsultationCenter passes token 1, and the other cases use no tokens. Names not listed
        /// push nothing.
        /// </summary>
        private static async Task HandleMenuItemTappedIn_iOS(NavigationPageViewModelBase navigationPageViewModel, MenuItemDTO menuItem, string[] pageHandlerTokens)
        {
            switch (menuItem.Name)
            {
                case "Invitation":
                    // The invitation page gets a fixed store URL, not a value from PageHandler.
                    await navigationPageViewModel.PushAsync(new InvitationPage(@"https://www.apple.com/ios/app-store/"));
                    break;
                case "Hospital":
                    await navigationPageViewModel.PushAsync(new WebSitePage(pageHandlerTokens[1], pageHandlerTokens[2]));
                    break;
                case "IssarWebSite":
                    await navigationPageViewModel.PushAsync(new WebSitePage(pageHandlerTokens[1], pageHandlerTokens[2]));
                    break;
                case "EmployeeRating":
                    await navigationPageViewModel.PushAsync(new QrScanPage());
                    break;
                case "Facility":
                    await navigationPageViewModel.PushAsync(new FacilityRegionPage());
                    break;
                case "ConsultationCenter":
                    await navigationPageViewModel.PushAsync(new FacilityRegionPage(pageHandlerTokens[1]));
                    break;
                case "Issue":
                    await navigationPageViewModel.PushAsync(new IssueTrackingTabbedPage());
                    break;
                case "News":
                    await navigationPageViewModel.PushAsync(new NewsTabbedPage());
                    break;
                case "Golzar":
                    await navigationPageViewModel.PushAsync(new SearchMazarPage());
                    break;
                case "EmployeeSalary":
                    await navigationPageViewModel.PushAsync(new EmployeeSalaryPage());
                    break;
                case "IsgrSalary":
                    await navigationPageViewModel.PushAsync(new IsgrSalaryMasterDetailPage());
                    break;
                case "ShahedFund":
                    await navigationPageViewModel.PushAsync(new ShahedFundLoanInfoPage());
                    break;
                case "MedicalCommission":
                    await navigationPageViewModel.PushAsync(new MedicalCommissionPage());
                    break;
                case "InsertComplaint":
                    // Pushes a terms page and gives it the complaint-category page as an argument.
                    await navigationPageViewModel.PushAsync(new Base.Common.Pages.TermsOfServicePage("10", new SelectComplaintCategoryPage()));
                    break;
                case "ComplaintTracking":
                    await navigationPageViewModel.PushAsync(new ComplaintTrackingPage());
                    break;
            }
        }
    }
}
