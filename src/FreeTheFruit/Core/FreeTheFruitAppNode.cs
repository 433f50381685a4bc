/*
 * Base scene node that reaches the app and screen through IoC, plays sounds, and loads graphics
 * libraries and audio. Each Require call loads a resource only when needed and adds an action to
 * disposeActions that releases it. Static and protected helpers convert between frame rates, order
 * children by Y and align items to screen edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Millipede.Core;
using TK421;

namespace FreeTheFruit.Core {
	public class FreeTheFruitAppNode : AppNode {

		public FreeTheFruitAppNode() {
		}

		public FreeTheFruitApp App {
			get {
				return IoC.Resolve<FreeTheFruitApp>();
			}
		}

		public ScreenFit Screen {
			get {
				return IoC.Resolve<ScreenFit>();
			}
		}

		public virtual void Prepare() {}

		public virtual void Begin() {}

		/// <summary>
		/// Returns the duration of the started voice. If the engine returns no voice, it logs a
		/// warning and returns 0.
		/// </summary>
		public double PlaySFX(string sfxID, float volume = 1, float pan = 0) {
			var voice = audioEngine.Play(sfxID, volume, pan);
			if (voice != null)
				return voice.GetDuration();
			Logger.Warn("Activity#PlaySFX", string.Format("Possible invalid audio Id: {0}", sfxID));
			return 0;
		}

		/// <summary>
		/// The file name is the base name plus the screen's asset suffix plus _library.tk421 or
		/// _library.json. A library already loaded under another prefix throws. One loaded under
		/// the same prefix, or with no prefix recorded, is reused without a second unload action,
		/// while a new load registers its unload.
		/// </summary>
		public void RequireLibrary (string name, string prefix = "", bool binaryFormat = true, bool mipmaps=true)
		{
			var libraryName = name + graphicsEngine.Screen.DefaultAssetSuffix + (binaryFormat ? "_library.tk421" : "_library.json");


			if (graphicsEngine.LibraryManager.IsLibraryLoaded (libraryName)) {
					
				var libPrefix = graphicsEngine.LibraryManager.PrefixForLibrary(libraryName);
				if (libPrefix != null && !string.Equals(libPrefix, prefix)) {
					throw new Exception(string.Format("Library is already loaded with a different prefix, \"{0}\".", libPrefix));
				}
				
			} else {
				graphicsEngine.LibraryManager.LoadLibrary (libraryName, "assets/tk421", prefix,
				                                           binaryFormat ? LibraryManager.LibraryFormat.Binary : LibraryManager.LibraryFormat.JSON, mipmaps);
				
				disposeActions.Add (() => {
					graphicsEngine.LibraryManager.UnloadLibrary (libraryName);
				});
			}
		}

		/// <summary>
		/// The clear action is added even when the sound was already loaded, so each call adds one.
		/// A failed load is only logged through resourceLoader.
		/// </summary>
		public void RequireAudio (string audioName, string group = null, AudioPlayMode mode = AudioPlayMode.Interrupt, int voiceCount = 1)
		{
			if (!audioEngine.IsLoaded (audioName)) {
				
				Logger.Debug ("LoadAudio", "{0} {1}", audioName, voiceCount);
				
				var sound = audioEngine.Load (audioName, group, false, mode, voiceCount);
				
				if (sound == null) {
					resourceLoader.LogResource (audioName, "audio");
				}
			}
			disposeActions.Add (() => {
				audioEngine.ClearSound(audioName);
			});
		}

		public void RequireAudio (string[] audioNames, string group = null)
		{
			foreach (string audioName in audioNames) {
				RequireAudio (audioName, group);
			}
		}

		/// <summary>
		/// Each single-voice effect gets a group named after itself; multi-voice effects get no
		/// group.
		/// </summary>
		public void RequireSFX(string[] sfxNames, int voiceCount = 1)
		{
			foreach(var sfx in sfxNames) {
				RequireAudio(sfx, voiceCount > 1 ? null : sfx, voiceCount: voiceCount);
			}
		}

		/// <summary>
		/// Requires every audio resource whose name starts with the prefix, ignoring case.
		/// </summary>
		public void RequireSFXPrefix(string prefix, int voiceCount = 1) {
			var matches = (from item in resourceLoader.AudioResourceNames where item.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) select item).ToList();
			RequireSFX(matches.ToArray(), voiceCount);
		}

		public void RequireMusic(string musicName) {
			RequireAudio(musicName, "music", AudioPlayMode.Looped);
		}

		public const double FPS = 60;

		public const double FPSAnim = 30;
	
		/// <summary>
		/// Equals 2: the number of game frames each animation frame spans.
		/// </summary>
		public static double FPSAnimToFPS = FPS / FPSAnim;

		/// <summary>
		/// Truncates toward zero: 0.5 s gives 30 frames, and 0.01 s gives 0.
		/// </summary>
		protected int SecondsToFrames(float seconds) {
			return (int)(seconds*FPS);
		}

		/// <summary>
		/// Adds each child back to the parent in ascending Y order.
		/// </summary>
		public static void ZSortChildrenUsingY(DisplayObject parent) {
			var children = ZSortDisplayObjectList(new List<DisplayObject>(parent.Children));

			foreach(var child in children) {
				parent.AddChild(child);
			}
		}

		/// <summary>
		/// Selection sort that empties the input list: each pass takes the child with the smallest
		/// Y. Because the comparison is strict, ties keep the earlier child.
		/// </summary>
		public static List<DisplayObject> ZSortDisplayObjectList(List<DisplayObject> children) {
			var sorted = new List<DisplayObject>();

			while(children.Count > 0) {

				DisplayObject lowestChild = null;
				Single lowestY = float.PositiveInfinity;

				foreach(var child in children) {
					if(child.Position.Y < lowestY) {
						lowestY = child.Position.Y;
						lowestChild = child;
					}
				}

				children.Remove(lowestChild);
				sorted.Add(lowestChild);
			}

			return sorted;
		}
		
		/// <summary>
		/// Moves the item so the chosen bound lands at padding from a screen edge, or so its centre
		/// lands at the screen centre. delta keeps the offset between the item's origin and that
		/// bound. For example, bounds left at X 40 with item.X 50 and padding 10 give delta 10 and
		/// item.X 20. Centring ignores padding.
		/// </summary>
		protected void AlignToScreen(DisplayObject item, Alignment h, Alignment v, float padding = 0) {
			var rect = item.GetBounds(null);
			var center = MilliMath.Center(rect);
			
			float delta;
			
			switch(h) {
			case Alignment.Left:
				delta = item.X - rect.Left;
				item.X = padding + delta;
				break;
			case Alignment.Centre:
				delta = item.X - center.X;
				item.X = graphicsEngine.Screen.Width/2+delta;
				break;
			case Alignment.Right:
				delta = item.X - rect.Right;
				item.X = graphicsEngine.Screen.Width - padding + delta;
				break;
				
			}
			
			switch(v) {
			case Alignment.Top:
				delta = item.Y - rect.Top;
				item.Y = padding + delta;
				break;
			case Alignment.Centre:
				delta = item.Y - center.Y;
				item.Y = graphicsEngine.Screen.Height/2+delta;
				break;
			case Alignment.Bottom:
				delta = item.Y - rect.Bottom;
				item.Y = graphicsEngine.Screen.Height - padding + delta;
				break;
				
			}
		}
	}
}
