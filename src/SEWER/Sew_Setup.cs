/*
 * Holds drawing options for sewer elements and their longitudinal profiles as plain read-write
 * properties, with no logic beyond one constructor default. The main settings class also keeps an
 * array of profile-table row descriptions, each held in the second class.
 */
using Caldaria.Toolcaz;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Caldaria.Toolcaz.SEWER
{
    /// <summary>
    /// Every bool starts false and every number starts at 0. Every string and array starts null
    /// until a caller assigns it. Only SProfile_DrawPlane is created up front.
    /// </summary>
    public class ClassSettingsSewer
    {
        /// <summary>
        /// Each group pairs a bool switch with its options. The options are kept whether or not the
        /// switch is on, and nothing in this class reads or validates them.
        /// </summary>
        public bool SBlocks { get; set; }
        public double SBlocks_Scale { get; set; }
        public double SBlocks_WidthFactor { get; set; }

        public bool SBlocksMid { get; set; }
        public double SBlocksMid_Scale { get; set; }
        public double SBlocksMid_WidthFactor { get; set; }

        public bool SPolylines { get; set; }


        /// <summary>
        /// The start and end switches are separate, but both share the single SBlocksStartEnd_Scale
        /// value.
        /// </summary>
        public bool SBlocksStart { get; set; }
        public bool SBlocksEnd { get; set; }
        public double SBlocksStartEnd_Scale { get; set; }

        public bool SElevInvert { get; set; }
        public string SElevInvert_Name { get; set; }
        public string SElevInvert_Layer { get; set; }
        public double SElevInvert_Scale { get; set; }
        public double SElevInvert_Offset { get; set; }
        public double SElevInvert_Offset_StartLink { get; set; }

        public double SElevInvert_WidthFactor { get; set; }


        public bool SBlockCross { get; set; }
        public string SBlockCross_Name { get; set; }
        public string SBlockCross_Layer { get; set; }
        public double SBlockCross_Scale { get; set; }
        public double SBlockCross_WidthFactor { get; set; }



        /// <summary>
        /// The profile scales are stored as whole numbers, so a fractional scale cannot be held
        /// here, unlike SProfile_Box and the other doubles.
        /// </summary>
        public int SProfile_ScaleH { get; set; }
        public int SProfile_ScaleV { get; set; }
        public double SProfile_Box { get; set; }
        public int SProfile_SpaceBetween { get; set; }
        /// <summary>
        /// The constructor gives this an empty list, so reading Count or adding items works without
        /// a null check unless a caller later assigns null.
        /// </summary>
        public List<int> SProfile_DrawPlane { get; set; }
        public double SProfile_ProfileTableSpace { get; set; }
        public bool   SProfile_InterpolationDraw { get; set; }
        public double SProfile_InterpolationDistance { get; set; }

        public bool SProfile_Cross { get; set; }
        public string SProfile_Cross_BckInfo { get; set; }
        public string SProfile_Cross_BckInfoLayer { get; set; }
        public double SProfile_Cross_BckInfoScale { get; set; }
        public double SProfile_Cross_BckInfoWFactor { get; set; }



        /// <summary>
        /// The grid intervals and margins are ints, while the text height and width factor are
        /// doubles.
        /// </summary>
        public int  SProfileGrid_IntervalX { get; set; }
        public string SProfileGrid_IntervalX_Format { get; set; }
        public int SProfileGrid_IntervalY { get; set; }
        public string SProfileGrid_IntervalY_Format { get; set; }
        public string  SProfileGrid_Layer { get; set; }
        public int  SProfileGrid_MarginTop { get; set; }
        public int  SProfileGrid_MarginBottom { get; set; }
        public double SProfileGrid_HText { get; set; }
        public string SProfileGrid_TextLayer { get; set; }
        public double SProfileGrid_TextWidthFactor { get; set; }


        public string  SProfileBlockID_Name { get; set; }
        public string  SProfileBlockID_Layer { get; set; }
        public double SProfileBlockID_Scale { get; set; }
        public double SProfileBlockID_WidthFactor { get; set; }


        public string SProfileBlockInfo_Name { get; set; }
        public string SProfileBlockInfo_Layer { get; set; }
        public double SProfileBlockInfo_Scale { get; set; }
        public double SProfileBlockInfo_WidthFactor { get; set; }


        public string SProfileTable_Layer { get; set; }
        public double SProfileTable_HText { get; set; }
        public int SProfileTable_WidthMinCol { get; set; }
        public int SProfileTable_NumRows { get; set; }
        public int SProfileTable_WidthTitle { get; set; }


        public string SProfileAxis_BlockName { get; set; }
        public string SProfileAxis_Layer { get; set; }
        /// <summary>
        /// Unlike SProfile_DrawPlane, this array stays null until assigned, so callers must check
        /// it before iterating.
        /// </summary>
        public ClassSettingsSProfileTable [] SetProfileTable { get; set; }


        public bool GralSetPropLayer { get; set; }
        public bool Gral3D { get; set; }

        /// <summary>
        /// Creates only the draw plane list and leaves filling every other setting to the code that
        /// builds this object.
        /// </summary>
        public ClassSettingsSewer()
        {
            SProfile_DrawPlane = new List<int>();
        }
    }

    /// <summary>
    /// Describes one profile-table row. Its strings and the Fields array start null, and Row_height
    /// and Widt_factor start at 0.
    /// </summary>
    public class ClassSettingsSProfileTable
    {
        public string Row { get; set; }
        public string Title { get; set; }
        public string Orientation { get; set; }

        public string [] Fields { get; set; }
        public string Format { get; set; }
        public double Row_height { get; set; }
        public double Widt_factor { get; set; }
    }
}
