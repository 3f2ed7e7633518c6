using Sense.Algorithm.Comm;
using System;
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
        public void TooFewPairsIsLoggedAndRefused()
        {
            string name = Guid.NewGuid().ToString("N");
            string text = "序号:1,启用:True,缺陷名称:" + name + ",";

            Assert.Throws<NotSupportedException>(() => new DefectInfoConverter().ConvertFrom(null, CultureInfo.InvariantCulture, text));

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains(name, File.ReadAllText(log));
        }
    }
}
