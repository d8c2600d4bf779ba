using System;
using System.Drawing;
using System.Reflection;
using Valdaro.Configuration;
using Xunit;

namespace Valdaro.Tests
{
	public class ResourceTests
	{
		[Fact]
		public void ResourceSetsLoadFromTheBuiltAssembly()
		{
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
