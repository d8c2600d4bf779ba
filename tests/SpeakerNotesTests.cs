/*
 * Tests GRPPTConnector.GetSpeakerNotes on a presentation built here with the Open XML SDK, and the
 * per-cue speaker notes kept by GRCueStorage. Presentation gives each slide a title placeholder
 * and, when notes are given, a notes page with slide-number and body placeholders, so the reader
 * has to pick out the body text. Files go into a TempAppData folder, which Dispose removes after
 * each test because xUnit creates a new instance for every test.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using PptTools;
using Valdaro.CuesNew;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;

namespace Valdaro.Tests
{
	/// <summary>
	/// Speaker notes: read per slide from a presentation, and kept per cue and sub-cue.
	/// </summary>
	public class SpeakerNotesTests : IDisposable
	{
		/// <summary>
		/// One folder per test instance, disposed in Dispose.
		/// </summary>
		readonly TempAppData files = new TempAppData();

		public void Dispose() { files.Dispose(); }

		/// <summary>
		/// A placeholder shape of the given type. Its text body starts with BodyProperties and
		/// ListStyle, followed by one paragraph holding one run for each string.
		/// </summary>
		static Shape Placeholder(PlaceholderValues type, params string[] paragraphs)
		{
			return new Shape(
				new NonVisualShapeProperties(new NonVisualDrawingProperties { Id = 2, Name = "Text" }, new NonVisualShapeDrawingProperties(),
					new ApplicationNonVisualDrawingProperties(new PlaceholderShape { Type = type })),
				new ShapeProperties(),
				new TextBody(new OpenXmlElement[] { new A.BodyProperties(), new A.ListStyle() }.Concat(paragraphs.Select(p => new A.Paragraph(new A.Run(new A.Text(p)))))));
		}

		/// <summary>A presentation whose slides have these notes (null: no notes page).</summary>
		string Presentation(params string[][] notes)
		{
			// Each call writes notes.pptx in the test folder.
			string path = files.File("notes.pptx");
			using (PresentationDocument doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
			{
				PresentationPart part = doc.AddPresentationPart();
				part.Presentation = new DocumentFormat.OpenXml.Presentation.Presentation(new SlideIdList());
				for (int i = 0; i < notes.Length; i++)
				{
					SlidePart slide = part.AddNewPart<SlidePart>();
					slide.Slide = new Slide(new CommonSlideData(new ShapeTree(Placeholder(PlaceholderValues.Title, "Slide " + i))));
					// A null entry leaves the slide with no notes part, which the reader returns
					// as "".
					if (notes[i] != null)
					{
						// The slide-number placeholder holds i + 1. The expected "Welcome\nSecond
						// line" shows that only the body is read, with its paragraphs joined by
						// "\n".
						slide.AddNewPart<NotesSlidePart>().NotesSlide = new NotesSlide(new CommonSlideData(new ShapeTree(
							Placeholder(PlaceholderValues.SlideNumber, (i + 1).ToString()), Placeholder(PlaceholderValues.Body, notes[i]))));
					}
					// Slide IDs start at 256, the lowest the Open XML format allows. The
					// relationship ID ties the list entry to its slide part, and the list order is
					// the slide order.
					part.Presentation.SlideIdList.Append(new SlideId { Id = (uint)(256 + i), RelationshipId = part.GetIdOfPart(slide) });
				}
			}
			return path;
		}

		[Fact]
		public void APresentationGivesTheNotesOfEachSlide()
		{
			// Three slides, where the middle one has no notes page.
			string file = Presentation(new[] { "Welcome", "Second line" }, null, new[] { "Thanks" });
			Assert.Equal(new[] { "Welcome\nSecond line", "", "Thanks" }, new GRPPTConnector().GetSpeakerNotes(file));

			string notAPresentation = files.File("notes.txt");
			File.WriteAllText(notAPresentation, "text");
			// A file that is not a presentation gives an empty result, not an exception.
			Assert.Empty(new GRPPTConnector().GetSpeakerNotes(notAPresentation));
		}

		[Fact]
		public void ACueKeepsItsNotesApartFromItsSubCuesAndAPastedCopyTakesThemAll()
		{
			// A random list number keeps this run's entries apart from others in the shared
			// CueStorage.xml. The cue is 7 and its copy is 8.
			uint list = (uint)new Random().Next(1 << 30), cue = 7, copy = 8;
			GRCueStorage.SetSpeakerNotes(list, cue, "Cue");
			GRCueStorage.SetSpeakerNotes(list, cue, 0, "Slide one");
			GRCueStorage.SetSpeakerNotes(list, cue, 1, "Slide two");
			// Copied before clearing, so the copy holds the cue's note and both sub-cue notes.
			GRCueStorage.Copy(list, cue, list, copy);

			// Clearing removes only the sub-cue notes and leaves the cue's own "Cue", as the next
			// assertion shows.
			GRCueStorage.ClearSpeakerNotes(list, cue);
			Assert.Equal(new[] { "Cue", null, null }, new[] { GRCueStorage.SpeakerNotes(list, cue), GRCueStorage.SpeakerNotes(list, cue, 0), GRCueStorage.SpeakerNotes(list, cue, 1) });
			Assert.Equal(new[] { "Cue", "Slide one", "Slide two" }, new[] { GRCueStorage.SpeakerNotes(list, copy), GRCueStorage.SpeakerNotes(list, copy, 0), GRCueStorage.SpeakerNotes(list, copy, 1) });
			// The notes are written to CueStorage.xml in the program's data folder, not just kept
			// in memory.
			string kept = File.ReadAllText(Path.Combine(Valdaro.ApplicationFramework.ObjectFactory.FileLocator().AppDataPath, "CueStorage.xml"));
			Assert.Contains("Slide two", kept);

			// Deleting the list removes the copy's notes as well.
			GRCueStorage.Delete(list);
			Assert.Null(GRCueStorage.SpeakerNotes(list, copy));
		}
	}
}
