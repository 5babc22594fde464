using System.Collections.Generic;
using CYRETIX.Weltevio.Contracts.Common;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Request;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response;

namespace CYRETIX.Weltevio.Contracts.Common
{
    /// <summary>
    /// What every service answer carries: whether it failed and, if so, the server's error code.
    /// </summary>
    public class AppUserResponseBase
    {
        public bool IsError { get; set; }

        public string ErrorCode { get; set; }
    }
}

namespace CYRETIX.Weltevio.Contracts.Common.UserManagement
{
    public class ChangePasswordRequest
    {
        public string Username { get; set; }

        public string NewPassword { get; set; }

        public string NewPasswordConfirmation { get; set; }

        public string OldPassword { get; set; }
    }
}

namespace CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data
{
    /// <summary>
    /// The signed-in person as the side menu shows them.
    /// </summary>
    public class PersonDTO
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int ApplicantId { get; set; }
    }

    /// <summary>
    /// One tile of the desktop. PageHandler names the page type and its constructor arguments,
    /// separated by '|'; Title is filled on the phone from the localized Name.
    /// </summary>
    public class MenuItemDTO
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public int Sequence { get; set; }

        public string ImageName { get; set; }

        public string PageHandler { get; set; }

        public List<MenuItemDTO> ChildMenuItems { get; set; }
    }
}

namespace CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Request
{
    public class GetMenuItemRequest
    {
        public int MenuId { get; set; }

        public string ClientVersion { get; set; }
    }
}

namespace CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response
{
    public class UserBriefProfileResponse : AppUserResponseBase
    {
        public PersonDTO Person { get; set; }
    }

    /// <summary>
    /// The sign-in answer; both factors fill this one shape.
    /// </summary>
    public class LoginResponse : UserBriefProfileResponse
    {
        public List<string> Rolls { get; set; }

        public bool ForceChangePassword { get; set; }
    }

    public class PhotoResponse : AppUserResponseBase
    {
        public byte[] Photo { get; set; }
    }

    public class MenuItemResponse : AppUserResponseBase
    {
        public List<MenuItemDTO> MenuItems { get; set; }
    }
}

namespace CYRETIX.Weltevio.MiddleService.Contracts
{
    /// <summary>
    /// The service operations called by name.
    /// </summary>
    public interface ICmsMiddleService
    {
        PhotoResponse GetPhotoByApplicantId(string applicantId);

        MenuItemResponse GetPublicMenuItemsByClientVersion(GetMenuItemRequest request);

        MenuItemResponse GetMenuItemsByClientVersion(GetMenuItemRequest request);
    }
}
