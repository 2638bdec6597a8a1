/*
 * Checks what the player relies on at launch. A media URI that matches no rewrite rule yields an
 * ordinary HttpWebRequest for the same address. ModelParser reads the launch XML into a VideoType,
 * a bonus URL, user information and a video item.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Model;
using MelnoDex.Core.Network;
using Xunit;

namespace MelnoDex.Tests
{
    public class LaunchTests
    {
        private static Stream Xml(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        // Job 18: request rewriting and the player's launch parameters.
        [Fact]
        public void LaunchParametersAndRequestsAreRead()
        {
            TestApp.Start();
            var uri = new Uri("http://localhost/media/files/1003.mp4");
            // With no rewrite for this URI, Create must return an HttpWebRequest whose RequestUri
            // is unchanged.
            Assert.Null(CustomWebRequestCreator.Instance.GetMatchRewrite(uri.ToString()));
            Assert.Equal(uri, Assert.IsType<HttpWebRequest>(CustomWebRequestCreator.Instance.Create(uri)).RequestUri);

            // The video in the program's own format.
            var video = new MemoryStream();
            ModelParser.WriteXml(video, new VideoItem { Id = "1001", Title = "Le Chemin des Dunes" });
            // The video XML comes from ModelParser itself. Everything before "<VideoItem" is cut
            // off so the element can be nested inside Init.
            var videoXml = Encoding.UTF8.GetString(video.ToArray());
            var launch = ModelParser.ParseInitializationParams(Xml(
                "<Init><VideoType>bonustype</VideoType><BonusUrl>http://localhost/media/bonus/1001-1.ism/manifest</BonusUrl>"
                + "<User><ClientId>4242</ClientId><DeviceDetails>Windows</DeviceDetails></User>"
                + videoXml.Substring(videoXml.IndexOf("<VideoItem")) + "</Init>"));
            // "bonustype" in lower case still gives VideoType.BonusType, so the type name is read
            // without regard to case.
            Assert.Equal(VideoType.BonusType, launch.VideoType);
            Assert.EndsWith("1001-1.ism/manifest", launch.BonusUrl);
            Assert.Equal(4242, launch.UserInfo.ClientId);
            Assert.Equal("Le Chemin des Dunes", launch.Video.Title);

            var trailer = ModelParser.ParseInitializationParams(Xml("<Init><VideoType>TrailerType</VideoType><BonusUrl>x</BonusUrl></Init>"));
            // For a trailer the supplied BonusUrl is not kept, and with no User element UserInfo
            // stays null. An empty User element instead makes parsing throw.
            Assert.Null(trailer.BonusUrl);
            Assert.Null(trailer.UserInfo);
            Assert.ThrowsAny<Exception>(() => ModelParser.ParseInitializationParams(Xml("<Init><User /></Init>")));
        }
    }
}
