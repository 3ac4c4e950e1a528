/*
 * Reads flag values from the command line: each method finds the first occurrence of its flag and
 * takes the argument right after it.
 */
using System;

namespace Publisher.Infrastructure.Helpers
{
    public static class StartupArgs
    {
        public static string GetIntegrationFile(string[] args)
        {
            var index = Array.IndexOf(args, "-p") + 1;

            // A missing flag makes IndexOf return -1, so index is 0; a flag in last place gives an
            // index past the end; both cases return an empty string. For -p "a b" the quotes are
            // removed, giving a b.
            if (index < 1 || index > args.Length - 1)
            {
                return string.Empty;
            }

            return args[index].Replace("\"", "");
        }

        public static string GetJwt(string[] args)
        {
            var index = Array.IndexOf(args, "-tk") + 1;

            if (index < 1 || index > args.Length - 1)
            {
                return string.Empty;
            }

            // Unlike the integration file path, the token is returned with any quotes kept.
            return args[index];
        }

        public static void ExecuteU(string[] args, Publisher.Infrastructure.App.AppInfo appInfo)
        {
            var index = Array.IndexOf(args, "-u") + 1;

            if (index < 1 || index > args.Length - 1)
            {
                return;
            }

            // When -u has a value, that folder is stored and both upload-only and
            // continue-publication are switched on; without a value, nothing is stored.
            appInfo.AddData(Publisher.Infrastructure.App.AppInfo.SAVECOPYFOLDER, args[index].Replace("\"", ""));
            appInfo.AddData(Publisher.Infrastructure.App.AppInfo.UPLOADONLY, true);
            appInfo.AddData(Publisher.Infrastructure.App.AppInfo.CONTINUEPUBLICATION, true);
        }
    }
}
