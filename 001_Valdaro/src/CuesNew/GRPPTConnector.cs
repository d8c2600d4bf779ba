/*
 * Opens a .pptx read-only with the Open XML SDK and walks the slides in the order of the
 * presentation's slide ID list. For each slide, NotesOf collects the text of the notes page's body
 * placeholder, so a list index matches the slide's 0-based position.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using A = DocumentFormat.OpenXml.Drawing;

namespace PptTools
{
    /// <summary>
    /// Reads the speaker notes of a presentation (.pptx), one string per slide in slide order.
    /// </summary>
    public class GRPPTConnector
    {
        /// <summary>
        /// A file that is not a presentation package gives no notes.
        /// </summary>
        public IList<string> GetSpeakerNotes(string fileName)
        {
            List<string> notes = new List<string>();
            try
            {
                // The using closes the package after reading, also when an exception leaves the
                // block.
                using (PresentationDocument document = PresentationDocument.Open(fileName, false))
                {
                    PresentationPart presentation = document.PresentationPart;
                    foreach (SlideId slideId in presentation.Presentation.SlideIdList.Elements<SlideId>())
                    {
                        SlidePart slide = (SlidePart)presentation.GetPartById(slideId.RelationshipId);
                        // A slide without a notes part adds "", keeping the indexes aligned with
                        // the slides.
                        notes.Add(NotesOf(slide.NotesSlidePart));
                    }
                }
            }
            catch (OpenXmlPackageException)
            {
            }
            catch (FileFormatException)
            {
            }
            // Also reached after a caught failure, with the notes read before it, none if opening
            // failed.
            return notes;
        }

        /// <summary>
        /// The text of the notes page's body placeholder, a line per paragraph.
        /// </summary>
        private static string NotesOf(NotesSlidePart notesPart)
        {
            if (notesPart == null)
            {
                return "";
            }
            List<string> lines = new List<string>();
            foreach (Shape shape in notesPart.NotesSlide.Descendants<Shape>())
            {
                PlaceholderShape placeholder = shape.Descendants<PlaceholderShape>().FirstOrDefault();
                // Only body placeholders count, so the slide image, slide number and a placeholder
                // with no type are left out.
                if (placeholder != null && placeholder.Type != null && placeholder.Type.Value == PlaceholderValues.Body && shape.TextBody != null)
                {
                    foreach (A.Paragraph paragraph in shape.TextBody.Elements<A.Paragraph>())
                    {
                        // Runs join without a separator: "Hello " and "world" give "Hello world".
                        lines.Add(string.Concat(paragraph.Descendants<A.Text>().Select(t => t.Text)));
                    }
                }
            }
            // Paragraphs "a" and "b" give "a\nb"; a page without body text gives "".
            return string.Join("\n", lines);
        }
    }
}
