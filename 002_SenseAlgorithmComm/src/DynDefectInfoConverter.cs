using System;
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// 动态调动显示类型转换                        
    /// </summary>
    public class DynDefectInfoConverter : System.ComponentModel.ExpandableObjectConverter
    {

        /// <summary>
        /// Only a DynDefectInfo destination is added here; a string destination is already accepted
        /// by the base converter, which is what the property grid asks for when it draws the
        /// summary text.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type? destinationType)
        {
            if (destinationType == typeof(DynDefectInfo)) return true;
            return base.CanConvertTo(context, destinationType);
        }


        /// <summary>
        /// Accepting string is what lets the property grid treat the summary text as editable and
        /// pass edited text back through ConvertFrom.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }


        /// <summary>
        /// Builds the one-line summary the property grid shows for a DynDefectInfo, and returns a
        /// DynDefectInfo asked for as a DynDefectInfo as it is. Other values or targets go to the
        /// base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
        {
            if (destinationType == typeof(string) && value is DynDefectInfo)
            {
                DynDefectInfo str = (DynDefectInfo)value;
                // This emits only ten "label:value" pairs, in a fixed order with "," between
                // them. The labels are display text only; ConvertFrom never reads them and locates
                // values purely by position. Numbers and bools use the current culture's ToString,
                // and defectClass is inserted unescaped.
                return "序号:" + str.id.ToString() + ",启用:" + str.enabled.ToString() + ",区域序号:" + str.regionid.ToString() + ",缺陷类型:" + str.defectID.ToString() + ",缺陷名称:" + str.defectClass + ",模板序号:" + str.modelChannel.ToString() + ",面积下限:" + str.area.ToString() + ",面积上限:" + str.areaUp.ToString() + ",个数:" + str.num1.ToString() + ",缩进:" + str.erovalue.ToString();
            }
            if (destinationType == typeof(DynDefectInfo) && value is DynDefectInfo)
                return value;

            // Anything other than a DynDefectInfo going to string, such as null or another type,
            // is handled by ExpandableObjectConverter.
            return base.ConvertTo(context, culture, value, destinationType);
        }


        /// <summary>
        /// Reads a DynDefectInfo back from "label:value,label:value,..." text. Each value is the
        /// text between the next ':' and the next ',', or the end of the text for the last one.
        /// The ten values ConvertTo writes are stored on the result, in the same order.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string str)
            {
                try
                {
                    // start1 is the colon that opens the current value and start2 is the comma
                    // that closes it. For "序号:3,启用:True", start1 = 2 and start2 = 4, so
                    // Substring(3, 1) gives "3".
                    int start1 = str.IndexOf(':');
                    int start2 = str.IndexOf(',');
                    // If the text has no ':' or no ',' at all, nothing is parsed and the value
                    // falls through to the base converter.
                    if (start1 != -1 && start2 != -1)
                    {
                        string id = str.Substring(start1 + 1, start2 - start1 - 1);
                        // Both searches resume after the previous comma, not after the previous
                        // colon. A ':' or ',' inside a value, for example in the defect name,
                        // therefore shifts every later field by one position.
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        // The order of these reads is the wire format. Inserting, removing or
                        // reordering one step moves every field after it.
                        string enabled = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string regionid = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string defectID = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        // This value is taken as raw text and becomes defectClass without any
                        // parsing.
                        string defectName = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string modelChannel = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string area = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string areaUp = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        string num1 = str.Substring(start1 + 1, start2 - start1 - 1);
                        start1 = str.IndexOf(':', start2 + 1);
                        start2 = str.IndexOf(',', start2 + 1);
                        // The last value has no ',' after it and ends at the end of the text.
                        if (start2 == -1) start2 = str.Length;
                        string erovalue = str.Substring(start1 + 1, start2 - start1 - 1);
                        DynDefectInfo DynDefectInfoObj = new DynDefectInfo();
                        // int.Parse, bool.Parse and double.Parse use the current culture, the same
                        // as ConvertTo, so a decimal separator written under one culture may not
                        // parse under another. bool.Parse accepts only "True" or "False", ignoring
                        // case.
                        DynDefectInfoObj.id = int.Parse(id);
                        DynDefectInfoObj.enabled = bool.Parse(enabled);
                        DynDefectInfoObj.regionid = int.Parse(regionid);
                        DynDefectInfoObj.defectID = int.Parse(defectID);
                        DynDefectInfoObj.defectClass = defectName;
                        DynDefectInfoObj.modelChannel = int.Parse(modelChannel);
                        DynDefectInfoObj.area = double.Parse(area);
                        DynDefectInfoObj.areaUp = double.Parse(areaUp);
                        DynDefectInfoObj.num1 = int.Parse(num1);
                        DynDefectInfoObj.erovalue = int.Parse(erovalue);
                        // A string that parses successfully is returned here and never reaches the
                        // base converter.
                        return DynDefectInfoObj;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in searching, cutting or parsing is logged together with the
                    // whole input text, then control continues to the base converter below.
                    AppLog.Error("无法将“" + (string)value + "”转换为DynDefectInfo类型。" + ex.ToString());
                }
            }

            // For a string the base ExpandableObjectConverter cannot convert, so it throws
            // NotSupportedException. A failed parse therefore still reaches the caller as an
            // exception after being logged.
            return base.ConvertFrom(context, culture, value);
        }

    }
}
