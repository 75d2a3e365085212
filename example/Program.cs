// Logs in to the SSO server, calls the gateway with the token, refreshes the token and logs out.
// Usage: dotnet run --project example -- [url] [user name] [password]
// The settings below are those of the stand-in in stubs/.
using System;
using mock.api.gw;
using mock.model;
using mock.sso;

namespace mock.example
{
    internal static class Program
    {
        // The stand-in's public key (Base64 SubjectPublicKeyInfo), for both the SSO and the validate key.
        private const string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAwkt/Cz/+npdjJfM14ekAUI6yVMOSRelnKgr2PXhzKBab0h5YHXwaHFkCbSbNFoU/E0yEU5EFk9lXgQTSqc4qUXJg+ch/yZPnaJS0OPF9F7kb1foOHub/r0hmjBK72TiU5fJFkJi0WAyFIltzaC4kALUsqPWNUyo850XzzAkxHd0th6WXnYZDWVO4OW9aOXeX4AO2MURQuQecyvUG7A70ayh1nb6rSoeERpd3Ha9h9o4+VPk0ebzztoigXoQKSrQ37FrtPy33cFXT0QmMEf/IRw+OsuvmsMGxIg0Db/UCuza1Uqw1+clnj1tIUBX6sWydLZYS1P6xd1Ln9xe83Q4Y7wIDAQAB";

        private static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:5080";
            var loginName = args.Length > 1 ? args[1] : "alice";
            var password = args.Length > 2 ? args[2] : "alice-pass";

            IMockSso sso = new MockSso(url + "/sso", PublicKey, PublicKey, "demo-app", "login-key",
                "http://example.local/app", "pc", "00-00-00-00-00-00", "example");
            IApiRequest api = new ApiRequest(url + "/gw", "demo-app", "demo-secret", "RELEASE",
                "127.0.0.1", "pc", "device-1", "00-00-00-00-00-00");

            var login = Print("Login", sso.Login(loginName, password));
            if (login.ResultState != ResultState.Ok)
            {
                return;
            }
            Print("PostForm", api.PostForm("/demo/echo", login.Data, "example", "city=Paris&lang=en"));
            Print("GetFlushToken", sso.GetFlushToken());
            Print("Logout", sso.Logout());
        }

        private static ResultModel<string> Print(string call, ResultModel<string> result)
        {
            Console.WriteLine("{0}: {1} {2} {3} {4}", call, result.ResultState, result.StatusCode, result.Message, result.Data);
            return result;
        }
    }
}
