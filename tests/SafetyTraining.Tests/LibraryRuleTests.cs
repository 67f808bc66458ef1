/*
 * Checks the shared control library and helpers one at a time, without starting the app or the
 * training service. The rules covered are the header display rule, the drop-down height and font
 * size, the removal of an XML wrapper, the signature pad's image and an Appearing behaviour. xUnit
 * builds a new instance for each test, so the constructor sets up the phone platform before every
 * one of them. Controls are built and read inside PhonePlatform.Invoke.
 */
using System.Threading.Tasks;
using Quararel.Xamarin.Behaviors;
using Quararel.Xamarin.Controls;
using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Helpers;
using Quararel.Xamarin.Models.Enums;
using SafetyTraining.Host;
using SkiaSharp;
using Syncfusion.XForms.SignaturePad;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class LibraryRuleTests
    {
        public LibraryRuleTests() => PhonePlatform.Init();

        /// <summary>
        /// Auto shows the header only for text that is not blank, so " " hides it. Yes shows the
        /// header even with empty text, and No hides it even with text.
        /// </summary>
        [Theory]
        [InlineData(HeaderDisplayOption.Auto, "Name", true)]
        [InlineData(HeaderDisplayOption.Auto, " ", false)]
        [InlineData(HeaderDisplayOption.Yes, "", true)]
        [InlineData(HeaderDisplayOption.No, "Name", false)]
        public void HeaderShowsByDisplayOptionAndText(HeaderDisplayOption display, string text, bool visible) =>
            Assert.Equal(visible, PhonePlatform.Invoke(() =>
                new PrimaryControlBase { HeaderDisplay = display, HeaderText = text }.IsHeaderVisible));

        /// <summary>
        /// With no row height set, 8 visible items give 240, so each row defaults to 30. A set
        /// height of 40 with 3 items gives 40 x 3 = 120.
        /// </summary>
        [Theory]
        [InlineData(null, ItemCount._8, 240)]
        [InlineData(40, ItemCount._3, 120)]
        public void ListHeightIsRowHeightTimesVisibleItems(int? rowHeight, ItemCount count, int height) =>
            Assert.Equal(height, PhonePlatform.Invoke(() =>
            {
                var list = new DropDownList { VisibleItemCount = count };
                // A null rowHeight leaves the default height in place.
                if (rowHeight != null) list.RowHeight = rowHeight.Value;
                return list.CalculatedListHeight;
            }));

        [Fact]
        public void ListRowsOnAPhoneTakeThePhoneFontSize() =>
            Assert.Equal(18.0, PhonePlatform.Invoke(() => new DropDownList().ItemFontSize));

        /// <summary>
        /// Drops the XML declaration and the string element around the JSON, and turns &amp;amp;,
        /// &amp;lt; and &amp;gt; back into &amp;, &lt; and &gt;.
        /// </summary>
        [Fact]
        public void RemoveXmlElementsLeavesTheWrappedJson() =>
            Assert.Equal("[{\"t\":\"Tools & <PPE>\"}]", ("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
                "<string xmlns=\"http://tempuri.org/\">[{\"t\":\"Tools &amp; &lt;PPE&gt;\"}]</string>").RemoveXmlElements());

        [Fact]
        public async Task SignaturePadAcceptGivesImageBytesAndClearDropsThem()
        {
            var pad = PhonePlatform.Invoke(() => new SignaturePad());
            PhonePlatform.Invoke(() =>
            {
                // Drawn past the 320 x 90 pad: the accepted image is still SignatureWidth x SignatureHeight.
                pad.FindByName<SfSignaturePad>("SFSig").AddStroke(new[] { new Point(10, 10), new Point(480, 120) });
                // Accept turns the drawn strokes into the image bytes.
                pad.AcceptCommand.Execute(null);
            });

            // The image is made after Accept returns, so the test waits for the bytes and for the
            // image to be shown.
            Assert.True(await PhonePlatform.WaitUntil(() => pad.ImageBytes != null && pad.ShowImage));
            // The stroke reaches 480 x 120, yet the image decodes at 320 x 90.
            using (var bitmap = SKBitmap.Decode(pad.ImageBytes))
                Assert.Equal((320, 90), (bitmap.Width, bitmap.Height));
            // The image source can read the image again, as after a re-layout.
            var source = (StreamImageSource)pad.ImageSource;
            // Each of the two reads must give the full bytes, so the source has to hand out a
            // fresh stream each time, not one already read to its end.
            for (var i = 0; i < 2; i++)
                using (var stream = await source.Stream(default))
                using (var read = new System.IO.MemoryStream())
                {
                    stream.CopyTo(read);
                    Assert.Equal(pad.ImageBytes, read.ToArray());
                }

            // Clear drops the bytes and hides the image again.
            PhonePlatform.Invoke(() => pad.ClearCommand.Execute(null));
            Assert.Null(PhonePlatform.Invoke(() => pad.ImageBytes));
            Assert.False(PhonePlatform.Invoke(() => pad.ShowImage));
        }

        [Fact]
        public void AppearingBehaviorInvokesTheViewModelsCommand()
        {
            var appeared = 0;
            PhonePlatform.Invoke(() =>
            {
                // The anonymous object works as a binding context because the binding finds
                // PageAppearingCommand by its name.
                var page = new ContentPage { BindingContext = new { PageAppearingCommand = new Command(() => appeared++) } };
                var action = new InvokeCommandAction();
                // The command is bound by path, not set directly, so it resolves only if the
                // action gets the page's binding context through the behavior.
                action.SetBinding(InvokeCommandAction.CommandProperty, "PageAppearingCommand");
                page.Behaviors.Add(new EventHandlerBehavior { EventName = "Appearing", Actions = { action } });
                // SendAppearing raises the page's Appearing event without any navigation.
                page.SendAppearing();
            });
            // One Appearing event ran the command exactly once.
            Assert.Equal(1, appeared);
        }
    }
}
