/*
 * Tests the text form of defect settings: DefectInfoConverter writes a DefectInfo as
 * comma-separated "label:value" pairs, each of three converters reads its own text back to the
 * same text, and text with too few pairs throws NotSupportedException and leaves its content in
 * the day's log.
 */
using Sense.Algorithm.Comm;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Xunit;

namespace SenseAlgorithm.Tests
{
    public class DefectInfoConverterTests
    {
        [Fact]
        public void SummaryCarriesTheValues()
        {
            DefectInfo info = new DefectInfo
            {
                id = 7,
                defectClass = "脏污",
                contrast = DefectContrast.亮瑕疵,
                threshold = 42,
                area = 150,
                ShowNeiber = true
            };

            string text = (string)new DefectInfoConverter().ConvertTo(null, CultureInfo.InvariantCulture, info, typeof(string));

            Assert.StartsWith("序号:7,", text);
            Assert.Contains(",缺陷名称:脏污,", text);
            Assert.Contains(",缺陷对比:亮瑕疵,", text);
            Assert.Contains(",静态阈值:42,", text);
            Assert.Contains(",面积:150,", text);
            Assert.EndsWith(",显示邻域:True", text);
        }

        [Fact]
        public void TextReadsBackToTheSameValues()
        {
            DynDefectInfo info = new DynDefectInfo
            {
                id = 7, enabled = true, regionid = 3, defectID = 5, defectClass = "脏污", modelChannel = 2, imgchannel = 3,
                imgSpace = ImageSpace.灰度, threshold = 42, thresholddown = 10, thresholdup = 200, area = 150.5,
                areaUp = 900, num1 = 4, logicType1 = LogicType.亮, logicvalue1 = 6, HoleAreaUp = 8.5, erovalue = 2,
                Condition = ConditionType.满足所有, CircularityUp = 0.9, ConvextyUp = 0.8, ShowNeiber = true
            };

            foreach (TypeConverter converter in new TypeConverter[] { new DefectBaseInfoConverter(), new DefectInfoConverter(), new DynDefectInfoConverter() })
            {
                string text = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, info, typeof(string));
                // The round trip compares text rather than objects, so fields a converter does not
                // write cannot fail it; the same DynDefectInfo is fed to all three converters.
                Assert.Equal(text, converter.ConvertTo(null, CultureInfo.InvariantCulture, converter.ConvertFrom(null, CultureInfo.InvariantCulture, text), typeof(string)));
            }
        }

        [Fact]
        public void TooFewPairsIsLoggedAndRefused()
        {
            // A fresh name makes the log check find this test's entry even when the day's log
            // already holds others.
            string name = Guid.NewGuid().ToString("N");
            string text = "序号:1,启用:True,缺陷名称:" + name + ",";

            Assert.Throws<NotSupportedException>(() => new DefectInfoConverter().ConvertFrom(null, CultureInfo.InvariantCulture, text));

            // The log is read from today's yyyy-MM-dd.log in a Log folder beside the test
            // binaries, so the check depends on the date at this line.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains(name, File.ReadAllText(log));
        }
    }
}
