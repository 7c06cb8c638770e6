/*
 * Pairs an open stream with the name of its file.
 */
using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TelroRel
{
    public class FileSelection
    {
        public Stream stream;
        public string filename;
    }
}
