/*
 * Handles registration and online reporting in a loop that runs once a second. Each pass reads the
 * disk serial as Uuid and pings a host to set Accessible. If the device is not registered, the
 * pass loads the account from REGISTER_INFO or requests it from the web service. Once registered,
 * it loads REGISTER_KEY or requests it, then decrypts the key with the embedded public key and
 * sets IsKey when the key's uuid matches this machine. Values fetched from the network are saved
 * to config, and a later pass loads them from there. IsKey gates automatic, manual and scheduled
 * work elsewhere.
 */
using LiquidData;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;

namespace LiquidCore
{
    public class NetManager
    {

        /// <summary>
        /// PEM public key used to decrypt the stored registration key.
        /// </summary>
        private const string PUBLIC_KEY = "-----BEGIN PUBLIC KEY-----\r\nMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQC6lV2fQb3d5bbElz89KTITEBhy\r\nvTGc8UabdA6/FsJwXDiQqZWJATG/9HGMEu7bdxDjuWct9XCTx5Up/HeDvJSwocUf\r\naHbahuFS4FiJkBCTBU9XQ1eaTI/rt6Y7kirsf1hdPkwhBJ+0aZ6E2GGAg66cTr2M\r\n0gBqzWjEwNWe1ADRJQIDAQAB\r\n-----END PUBLIC KEY-----";

        private static Thread mThread;
        private static bool mIsRun = false;
        /// <summary>
        /// Counts passes; the online report is sent when it is a multiple of ten, including the
        /// very first pass.
        /// </summary>
        private static int mKick;

        /// <summary>
        /// Holds the result of the last successful ping; if a ping throws, the previous value is
        /// kept.
        /// </summary>
        public static bool Accessible
        {
            get;set;
        }
        public static string Uuid
        {
            get; set;
        }
        public static string Account
        {
            get; set;
        }
        public static string Pwd
        {
            get; set;
        }
        public static bool IsRegister
        {
            get; set;
        }
        public static bool IsKey
        {
            get; set;
        }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    // Re-read every pass, and used both for the account request and for matching
                    // the key.
                    Uuid = Utils.GetHddSerial();
                    try
                    {
                        //判断是否可以上网
                        using (Ping p = new Ping())
                        {
                            // The host comes from the LIQUID_PING_HOST environment variable if
                            // set, otherwise from the built-in default, and the timeout is 1000
                            // ms.
                            Accessible = p.Send(Environment.GetEnvironmentVariable("LIQUID_PING_HOST") ?? "8.8.8.8", 1000).Status == IPStatus.Success;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    //获取账户密码
                    if (!IsRegister)
                    {
                        // GetAccount only stores REGISTER_INFO, so the account is loaded on a
                        // later pass through the else branch.
                        string e = ConfigData.GetOne("REGISTER_INFO");
                        if (string.IsNullOrEmpty(e))
                        {
                            if (Accessible)
                            {
                                GetAccount(Uuid);
                            }
                        }
                        else
                        {
                            // Malformed JSON throws here; the outer catch ends the pass, and the
                            // same parse is attempted again a second later.
                            AccountInfo ai = JsonConvert.DeserializeObject<AccountInfo>(e);
                            Account = ai.Username;
                            Pwd = ai.Password;
                            IsRegister = true;
                        }
                    }
                    // The key is checked only after account details are known, because GetKey
                    // needs them.
                    if (IsRegister && !IsKey)
                    {
                        string d = ConfigData.GetOne("REGISTER_KEY");
                        //获取注册信息特征码
                        if (string.IsNullOrEmpty(d))
                        {
                            if (Accessible)
                            {
                                GetKey(Account, Pwd);
                            }
                        }
                        else//判断特征码是否匹配
                        {
                            // The stored key is decrypted, decoded as UTF-8 and parsed as KeyInfo.
                            // A uuid mismatch leaves IsKey false, and the check repeats every
                            // pass.
                            byte[] key = Utils.decryptByPublicKey(d, PUBLIC_KEY);
                            string s = Encoding.UTF8.GetString(key);
                            KeyInfo ki = JsonConvert.DeserializeObject<KeyInfo>(s);
                            if (ki.Uuid == Uuid)
                            {
                                IsKey = true;
                            }
                        }
                    }

                    //远程记录在线状态
                    if (Accessible && mKick % 10 == 0)
                    {
                        // Sends the current account values, which are still null if registration
                        // has not finished.
                        Online(Account, Pwd);
                    }
                    mKick++;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1000);
            }
        }
        public static void Start()
        {
            if (!mIsRun)
            {
                mIsRun = true;
                mThread = new Thread(task);
                mThread.Start();
            }
        }
        /// <summary>
        /// Only clears the flag, so the loop exits after its current pass and its one-second sleep.
        /// </summary>
        public static void Stop()
        {
            mIsRun = false;
        }

        /// <summary>
        /// 获取账户信息
        /// </summary>
        /// <param name="uuid">设备码</param>
        public static void GetAccount(string uuid)
        {
            // Posts the uuid as a form body and treats code 0 with non-empty data as success,
            // storing that data as REGISTER_INFO. Network and parse failures are swallowed.
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.Encoding = Encoding.UTF8;
            string url = "http://open.device-vendor.example/api/open/device/account";

            try
            {
                //读取返回数据
                string read = wc.UploadString(url, $"type=8&sid={uuid}");
                var res = JsonConvert.DeserializeObject<ResInfo<string>>(read);
                //判断返回数据
                if (res.code == 0 && !string.IsNullOrEmpty(res.data))
                {
                    //保存账户信息
                    ConfigData.UpdateValue("REGISTER_INFO", res.data);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 获取注册特征码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public static void GetKey(string username, string password)
        {
            // Posts the account as a form body and stores non-empty data with code 0 as
            // REGISTER_KEY. Failures are swallowed, so the loop simply tries again.
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.Encoding = Encoding.UTF8;
            string url = "http://open.device-vendor.example/api/open/device/key";

            try
            {
                //读取返回数据
                string read = wc.UploadString(url, $"username={username}&password={password}");
                var res = JsonConvert.DeserializeObject<ResInfo<string>>(read);
                //判断返回数据
                if (res.code == 0 && !string.IsNullOrEmpty(res.data))
                {
                    //保存特征码
                    ConfigData.UpdateValue("REGISTER_KEY", res.data);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 记录设备在线信息
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public static void Online(string username, string password)
        {
            // The response is ignored, and failures are swallowed.
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.Encoding = Encoding.UTF8;
            string url = "http://open.device-vendor.example/api/open/device/online";

            try
            {
                //读取返回数据
                wc.UploadString(url, $"username={username}&password={password}");
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Emptying both entries and both flags makes the loop run the whole registration again
        /// from its first step.
        /// </summary>
        public static void ClearRegister()
        {
            ConfigData.UpdateValue("REGISTER_KEY", "");
            ConfigData.UpdateValue("REGISTER_INFO", "");
            IsRegister = false;
            IsKey = false;
        }

        /// <summary>
        /// 返回信息体
        /// </summary>
        public class ResInfo<T>
        {
            /// <summary>
            /// The callers treat code 0 as success.
            /// </summary>
            public int code { get; set; }
            public T data { get; set; }
        }
        /// <summary>
        /// 账户信息体
        /// </summary>
        public class AccountInfo
        {
            /// <summary>
            /// Maps the lowercase JSON keys onto these properties.
            /// </summary>
            [JsonProperty("username")]
            public string Username { get; set; }
            [JsonProperty("password")]
            public string Password { get; set; }
        }
        /// <summary>
        /// Key信息体
        /// </summary>
        public class KeyInfo
        {
            [JsonProperty("uuid")]
            public string Uuid { get; set; }
        }
    }
}
