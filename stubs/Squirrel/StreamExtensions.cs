// Stand-in for the part of the Squirrel updater library (squirrel.windows) that the app uses;
// Squirrel ships the NuGet namespace this extension comes from. No registry serves it.
using System.IO;

namespace NuGet
{
    public static class StreamExtensions
    {
        public static byte[] ReadAllBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
