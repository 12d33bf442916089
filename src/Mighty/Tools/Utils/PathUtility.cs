/*
 * Provides string helpers for file paths. They trim the last path segment, and they combine or
 * rewrite paths so that forward slashes are the only separators.
 */
using System.IO;

namespace Mighty.Tools.Utils
{
    /// <summary>
    /// Path相关的辅助函数
    /// </summary>
    public static class PathUtility
    {
        /// <summary>
        /// 去除路径中的文件名
        /// </summary>
        /// <param=completePath> 目录的完整路径 </param=completePath>
        public static string GetDirectoryPath( string completePath )
        {
            // The platform's main separator is tried first, and the alternate one only if the main
            // one is not found. For example, "Assets/Data/map.csv" gives "Assets/Data", and a
            // string with no separator comes back unchanged.
            int index = completePath.LastIndexOf( Path.DirectorySeparatorChar );
            if( index == -1 )
            {
                index = completePath.LastIndexOf( Path.AltDirectorySeparatorChar );
            }
            if( index == -1 )
            {
                return completePath;
            }
            return completePath.Substring( 0, index );
        }

        /// <summary>
        /// 制造Asset-Api风格路径
        /// </summary>
        /// <param=path>路径</param=path>
        public static string MakeAssetPath( string path )
        {
            // Backslashes are replaced explicitly, so this works on any platform. The second
            // replace only matters where the alternate separator is some other character.
            path = path.Replace( '\\', '/' );
            path = path.Replace( Path.AltDirectorySeparatorChar, '/' );
            return path;
        }

        /// <summary>
        /// 结合左右路径
        /// </summary>
        public static string Combine( string left, string right )
        {
            // Path.Combine returns right unchanged when right is rooted. The combined result is
            // then converted to forward slashes.
            string pathRes = Path.Combine( left, right );
            return MakeAssetPath( pathRes );
        }
    }
}
