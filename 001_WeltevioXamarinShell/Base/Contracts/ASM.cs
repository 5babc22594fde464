/*
 * Declares the request and response data of the sign-in, with its second-factor flag, and of the
 * security-question exchange, as plain property bags that the service calls serialize to JSON.
 */
using CYRETIX.Weltevio.Contracts.Common;

namespace ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Request
{
    public class LoginRequest
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool SendSecondFactor { get; set; }
    }

    public class GetSecurityQuestionRequest
    {
        public string Username { get; set; }
    }

    public class AnswerSecurityQuestionRequest
    {
        public int AppUserId { get; set; }

        public string SecurityAnswer { get; set; }
    }
}

namespace ASM.Weltevio.OutService.Contracts.Portal.Common.DataContracts.Responses
{
    /// <summary>
    /// The first factor's answer, the same shape as the second factor's, so that either can be
    /// kept as Global.LoginResponse.
    /// </summary>
    public class LoginResponse : CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response.LoginResponse
    {
    }
}

namespace ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Response
{
    /// <summary>
    /// Adds the question and the user id to the IsError and ErrorCode fields of
    /// AppUserResponseBase.
    /// </summary>
    public class GetSecurityQuestionResponse : AppUserResponseBase
    {
        public string SecurityQuestion { get; set; }

        public int AppUserId { get; set; }
    }

    /// <summary>
    /// Carries only the IsError and ErrorCode fields inherited from AppUserResponseBase.
    /// </summary>
    public class AnswerSecurityQuestionResponse : AppUserResponseBase
    {
    }
}
