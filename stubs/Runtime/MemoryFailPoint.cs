// Stand-in for System.Runtime.MemoryFailPoint, whose constructor throws NotImplementedException
// under Mono. It is compiled into the add-in, where it takes the place of mscorlib's type. Like the
// framework's, it refuses with InsufficientMemoryException when the memory asked for is not free.
using System.IO;
using System.Linq;

namespace System.Runtime
{
    public sealed class MemoryFailPoint : IDisposable
    {
        public MemoryFailPoint(int sizeInMegabytes)
        {
            if (sizeInMegabytes <= 0)
            {
                throw new ArgumentOutOfRangeException("sizeInMegabytes");
            }
            // the kernel's estimate of the memory that can be had without swapping, in kB
            string line = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemAvailable:"));
            long availableMegabytes = line == null ? long.MaxValue : long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
            if (sizeInMegabytes > availableMegabytes)
            {
                throw new InsufficientMemoryException(string.Format("{0} MB asked for, {1} MB available", sizeInMegabytes, availableMegabytes));
            }
        }

        public void Dispose()
        {
        }
    }
}
