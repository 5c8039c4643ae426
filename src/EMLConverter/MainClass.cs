/*
 * Initializes AppKit, then hands control to the Cocoa application run loop.
 */
using AppKit;
using EMLConverter;

namespace EMLConverter
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main(args);
		}
	}
}
