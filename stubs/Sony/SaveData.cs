// Stand-in for Sony's PS4 SaveData library: only the types the unused console sample code names; nothing is mounted.
namespace Sony.PS4.SaveData {
    public class PathName {
        public string Data;
    }
}

namespace Sony.PS4.SaveData.Mounting {
    public class MountPoint {
        public PathName PathName { get; set; }
    }
}

namespace Sony.PS4.SaveData.FileOps {
    using Sony.PS4.SaveData.Mounting;

    public class FileOperationResponse { }

    public abstract class FileOperationRequest {
        public abstract void DoFileOperations(MountPoint mp, FileOperationResponse response);
    }
}
