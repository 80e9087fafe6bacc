/*
 * Static holder of a list of directory names and a current index that starts at -1 with the list
 * empty.
 */
using System.Collections.Generic;

namespace SaveDataSample
{
    public static class SaveDataDirNames
    {
        private static List<string> dirNames = new List<string>();

        private static int currentIndex = -1;
    }
}
