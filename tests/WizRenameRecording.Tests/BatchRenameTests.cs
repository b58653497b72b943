using System.IO;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class BatchRenameTests
    {
        [Fact]
        public void BatchRenameMovesFileCompanionsThumbnailAndRow()
        {
            string file = PvrInstall.AddRecording("csi", "CSI Miami", "Ashes to Ashes");
            string baseName = Path.GetFileNameWithoutExtension(file);
            File.WriteAllText(Path.Combine(PvrInstall.RecordingDir, baseName + ".txt"), "comskip");
            File.WriteAllText(Path.Combine(PvrInstall.RecordingDir, baseName + ".cpf"), "file " + baseName + ".mpg\n");
            File.WriteAllText(PvrInstall.InstallDir + "media/art/" + baseName + ".jpg", "thumb");

            var run = PvrInstall.Batch(file, "{show}{[ - ]}{episode} {channel}");

            Assert.Equal(0, run.Code);
            string target = "CSI Miami - Ashes to Ashes 7";
            Assert.True(File.Exists(Path.Combine(PvrInstall.RecordingDir, target + ".mpg")));
            Assert.False(File.Exists(file));
            Assert.Equal("comskip", File.ReadAllText(Path.Combine(PvrInstall.RecordingDir, target + ".txt")));
            Assert.Equal("file " + target + ".mpg\n", File.ReadAllText(Path.Combine(PvrInstall.RecordingDir, target + ".cpf")));
            Assert.True(File.Exists(PvrInstall.InstallDir + "media/art/" + target + ".jpg"));
            Assert.Equal(PvrInstall.RecordingDir + "\\" + target + ".mpg",
                PvrInstall.Scalar("SELECT filename FROM Recording_Schedule WHERE filename=@f", PvrInstall.RecordingDir + "\\" + target + ".mpg"));
            Assert.Contains("Step4: Update recording table- Successful.", run.Output);
            Assert.Contains("Step4: Update recording table- Successful.", File.ReadAllText(PvrInstall.InstallDir + "logs/WizRenameRecording.log"));
        }
    }
}
