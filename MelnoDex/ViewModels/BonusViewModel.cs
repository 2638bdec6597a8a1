/*
 * Plays a video's first bonus clip by navigating to the player page, passing the clip URI in the
 * query string and, together with the video, in a PlayerParameters object. The constructor binds
 * PlayVideoCommand to that routine.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using MelnoDex.Core.Resources;
using System.Windows.Navigation;
using Microsoft.SilverlightMediaFramework.Core;
using GalaSoft.MvvmLight.Command;
using NExtensions.Input;
using NExtensions.InversionOfControl;
using NExtensions.Navigation;

namespace MelnoDex.ViewModels
{
	public class BonusViewModel : VideoViewModel
	{
		
		public BonusViewModel()
		{
			this.PlayVideoCommand = new Command(this.DoPlayVideo);
		}
		public string Name { get; set; }

		void DoPlayVideo()
		{
			// Without a valid license, playback goes ahead only when the video has no streaming
			// URI.
			if (!this.HasValidLicense && this.Video.StreamingUri != null)
				return;
			// Only the first bonus is played; an empty bonus list does nothing.
			Bonus bonus = this.Video.Bonuses.FirstOrDefault<Bonus>();
			if (bonus != null)
			{
				Uri uri = bonus.Uri;
				IoC.Get<NExtensions.Navigation.NavigationService>().Navigate(new Uri(string.Format("/Player/PlayerView?contentUri={0}", uri), UriKind.Relative), new PlayerParameters(this.Video, true, VideoType.BonusType, uri), null, null);
			}
		}
	}
}
