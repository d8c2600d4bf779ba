using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Resources.Extensions;
using Valdaro.Configuration;
using Xunit;

namespace Valdaro.Tests
{
	public class ResourceTests
	{
		/// <summary>
		/// The framework's ResourceManager constructor reads the assembly's attributes, and on Mono
		/// Valdaro.Controls' ThemeInfo cannot be read without PresentationFramework. This one reads
		/// the same manifest resource of the built assembly and is handed to the set class in its place.
		/// </summary>
		class ManifestResources : System.Resources.ResourceManager
		{
			private ResourceSet set;

			public ManifestResources(Type setClass, string baseName)
			{
				set = new ResourceSet(new DeserializingResourceReader(setClass.Assembly.GetManifestResourceStream(baseName + ".resources")));
				setClass.GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, this);
			}

			protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
			{
				return set;
			}
		}

		[Fact]
		public void ResourceSetsLoadFromTheBuiltAssembly()
		{
			new ManifestResources(typeof(Resources_Default), "Valdaro.Configuration.Resources.Default");
			new ManifestResources(typeof(Resources_ValdaroPro), "Valdaro.Configuration.Resources.ValdaroPro");
			new ManifestResources(typeof(Resources_ValdaroViewer), "Valdaro.Configuration.Resources.ValdaroViewer");
			new ManifestResources(typeof(FileTypes), "Valdaro.Configuration.FileTypes");
			// ResourceManager.LoadResources reads every property of each set class; none may be missing.
			foreach (Type t in new[] { typeof(Resources_Default), typeof(Resources_ValdaroPro), typeof(Resources_ValdaroViewer), typeof(FileTypes) })
			{
				foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Static))
				{
					if (p.Name != "ResourceManager" && p.Name != "Culture")
					{
						Assert.True(p.GetValue(null, null) != null, t.Name + "." + p.Name);
					}
				}
			}
			Assert.Equal("Preview & Projector", Resources_Default.TopMenu_Show_Dual);
			Assert.IsType<Bitmap>(Resources_Default.Button_Blank);
			Assert.IsType<Icon>(Resources_Default.Icon_Window);
			Assert.Contains("*.png", FileTypes.Images.Split(';'));
		}
	}
}
