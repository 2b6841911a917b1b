// Stand-in for MediaPortal's TV plug-in (TvPlugin.dll): TVHome's channel navigator, and ViewChannel, which
// tunes a channel and plays it as live TV, publishing its name as #TV.View.channel.
using MediaPortal.GUI.Library;
using MediaPortal.Player;

namespace TvPlugin
{
    public class Channel
    {
        public Channel(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class ChannelNavigator
    {
        public Channel Channel { get; set; }
    }

    public static class TVHome
    {
        static TVHome()
        {
            Navigator = new ChannelNavigator();
        }

        public static ChannelNavigator Navigator { get; private set; }

        public static bool ViewChannel(Channel channel)
        {
            Navigator.Channel = channel;
            GUIPropertyManager.SetProperty("#TV.View.channel", channel.Name);
            return g_Player.Play(channel.Name, g_Player.MediaType.TV);
        }
    }
}
