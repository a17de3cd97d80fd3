/*
 * Declares one method that takes a file path and returns a FileInfo.
 */
using System.IO;

namespace DRAVEVIO.Robotics.RIM
{
    public interface IGenerateControllerRSF
    {
        FileInfo GenerateRSF_V_2_0(string filePath);
    }
}
