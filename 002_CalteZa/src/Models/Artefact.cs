/*
 * Data shape for an artefact: id, alias, its contents, a list of images, and cover and icon files.
 */
using System.Collections.Generic;

namespace CalteZa.Models
{
    public class Artefact
    {
        public int id { get; set; }
        public string alias { get; set; }
        public List<Content> contents { get; set; }
        public List<FileSource> images { get; set; }
        public FileSource cover { get; set; }
        public FileSource icon { get; set; }
    }
}
