/*
 * Deletes browser data under SystemParam.CachePath. ClearCache removes everything except the two
 * cookie files at the top level, and ClearCookie removes only those two files, so each can run
 * without the other.
 */
using CaltaLor.Global;
using System;
using System.IO;

namespace CaltaLor.Utils
{
    public static class FileUtil
    {
        /// <summary>
        /// 浏览器引擎保存Cookie的文件
        /// </summary>
        private static readonly string[] CookieFiles = { "Cookies", "Cookies-journal" };

        /// <summary>
        /// 清空缓存目录，保留Cookie文件
        /// </summary>
        public static void ClearCache()
        {
            DirectoryInfo cacheDir = new DirectoryInfo(SystemParam.CachePath);
            if (!cacheDir.Exists)
            {
                return;
            }
            foreach (FileInfo file in cacheDir.GetFiles())
            {
                // Names are matched exactly and case-sensitively. Cookie files inside
                // subdirectories are removed along with their directory.
                if (Array.IndexOf(CookieFiles, file.Name) < 0)
                {
                    // A file that cannot be deleted throws and stops the rest of the clearing.
                    file.Delete();
                }
            }
            foreach (DirectoryInfo dir in cacheDir.GetDirectories())
            {
                // Each subdirectory is deleted with all its contents.
                dir.Delete(true);
            }
        }

        /// <summary>
        /// 删除Cookie文件
        /// </summary>
        public static void ClearCookie()
        {
            foreach (string name in CookieFiles)
            {
                //缓存目录不存在时.NET Framework的File.Delete会抛出DirectoryNotFoundException
                string file = Path.Combine(SystemParam.CachePath, name);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
