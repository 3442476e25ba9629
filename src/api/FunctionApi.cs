/*
 * Serializes sign-in credentials as JSON with "account" and "password" fields, POSTs them to
 * /userSignIn through BaseApi.Request, and returns the raw response text.
 */
using torvolin.common.toolkit;

namespace torvolin.common.api
{
    public class FunctionApi
    {
        public class UserSignInRequest
        {
            [Newtonsoft.Json.JsonProperty("account")]
            public string Account { get; set; }

            [Newtonsoft.Json.JsonProperty("password")]
            public string Password { get; set; }
        }
        public static string PostUserSignIn(UserSignInRequest request)
        {
            return BaseApi.Request("POST", "/userSignIn", Newtonsoft.Json.JsonConvert.SerializeObject(request));
        }
    }
}
