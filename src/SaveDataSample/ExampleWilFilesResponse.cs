/*
 * Request and response types for file operations on a mounted save. The enumerate request fills
 * its response with the save's text files, and the other responses hold the written or read data.
 */
using System;
using Sony.PS4.SaveData.FileOps;
using Sony.PS4.SaveData.Mounting;

namespace SaveDataSample
{
    public class ExampleWriteFilesResponse : FileOperationResponse {
        public System.DateTime lastWriteTime;
        public long totalFileSizeWritten;
    }

    public class ExampleEnumerateFilesRequest : FileOperationRequest {
        public override void DoFileOperations(MountPoint mp, FileOperationResponse response) {
            ExampleEnumerateFilesResponse myResponse = response as ExampleEnumerateFilesResponse;
            string playerFolder = mp.PathName.Data;
            // Searches the mount's folder and all its subfolders for names matching *.txt. The
            // response passed in must be an ExampleEnumerateFilesResponse, otherwise the as cast
            // gives null and the assignment throws NullReferenceException.
            myResponse.files = System.IO.Directory.GetFiles(playerFolder, @"*.txt", System.IO.SearchOption.AllDirectories);
        }
    }

    public class ExampleEnumerateFilesResponse : FileOperationResponse {
        public string[] files;
    }

    public class ExampleReadFilesResponse : FileOperationResponse {
        #region my data to read from disk...
        public string myTestData;
        public string myOtherTestData;
        public byte[] largeData;
        #endregion
    }
}
