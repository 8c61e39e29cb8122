namespace BelraLix
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_stat_ic_notification = 0x7f020000;
        }

        public partial class Id
        {
            public const int web_view = 0x7f030000;
        }

        public partial class Layout
        {
            public const int main = 0x7f040000;
        }
    }
}
