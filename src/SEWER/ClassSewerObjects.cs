/*
 * Defines the data objects for drawing sewer profiles and their lookup lists. A settings object is
 * filled from a string-keyed dictionary. A plane holds profiles, a profile holds links, and a link
 * holds cross points and refers to its end manholes. Most lookup lists ignore an item whose ID is
 * already present, and their getters return the first match or null. Class_List_MH also keeps a
 * per-manhole start count: all Add_MH calls with addStartLink must come before any
 * Get_ID_StartLink call, because the getter counts that number down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caldaria.Toolcaz.SEWER
{
    /// <summary>
    /// Each property is set only when its exact key (case-sensitive) appears in the dictionary
    /// passed to the constructor. Unknown keys are ignored, and absent keys leave the type default:
    /// 0, null or false, and an empty SProfile_DrawPlane list.
    /// </summary>
    public class ClassSettingsSProfile_DEPRECADO
    {
        public int SProfile_ScaleH { get; set; }
        
        public int SProfile_ScaleV { get; set; }
       
        /// <summary>
        /// Derived rather than read: the constructor sets it to ScaleH divided by ScaleV once all
        /// keys are read. For example, 1000 and 100 give 10.0. Because of the double cast, a zero
        /// ScaleV gives Infinity (or NaN when both are zero) instead of throwing.
        /// </summary>
        public double SProfile_Box { get; set; }
      
        public int SProfile_SpaceBetween { get; set; }
        public double SProfile_ProfileTableSpace { get; set; }
       
        public bool SProfile_InterpolationDraw { get; set; }
        
        public double SProfile_InterpolationDistance { get; set; }
      
        public bool SProfile_Cross { get; set; }
      
        public string SProfile_Cross_BckInfo { get; set; }
       
        public string SProfile_Cross_BckInfoLayer { get; set; }
     
        public double SProfile_Cross_BckInfoScale { get; set; }

        public double SProfile_Cross_BckInfoWFactor { get; set; }

        /// <summary>
        /// Plane numbers in ascending order, built from the SProfile_DrawPlane string by the
        /// constructor. The list may hold duplicates.
        /// </summary>
        public List<int> SProfile_DrawPlane { get; set; }

        public int SProfileGrid_IntervalX { get; set; }
       
        public string SProfileGrid_IntervalX_Format { get; set; }
        
        public int SProfileGrid_IntervalY { get; set; }
       
        public string SProfileGrid_IntervalY_Format { get; set; }
       
        public string SProfileGrid_Layer { get; set; }
       
        public int SProfileGrid_MarginTop { get; set; }
      
        public int SProfileGrid_MarginBottom { get; set; }

        public double SProfileGrid_HText { get; set; }
       
        public string SProfileGrid_TextLayer { get; set; }
      
        public double SProfileGrid_TextWidthFactor { get; set; }

        public string SProfileBlockID_Name { get; set; }

        public string SProfileBlockID_Layer { get; set; }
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
        public bool GralSetPropLayer { get; set; }

        /// <summary>
        /// The constructor never assigns this array, so it stays null until a caller sets it.
        /// </summary>
        public ClassSettingsSProfileTable[] SetProfileTable { get; set; }

        
        /// <summary>
        /// The list is created before the loop so a missing SProfile_DrawPlane key still leaves an
        /// empty, non-null list. Integer settings go through Convert.ToInt16, so a value outside
        /// -32768..32767 throws OverflowException. A text that can't be parsed throws
        /// FormatException. Either exception aborts construction partway through.
        /// </summary>
        public ClassSettingsSProfile_DEPRECADO(Dictionary<string, object> settings)
        {
            SProfile_DrawPlane = new List<int>();
            foreach (KeyValuePair<string, object> config in settings)
            {
                switch (config.Key)
                {
                    case "SProfile_ScaleH":
                        SProfile_ScaleH = Convert.ToInt16(config.Value);
                        break;
                    case "SProfile_ScaleV":
                        SProfile_ScaleV = Convert.ToInt16(config.Value);
                        break;

                    case "SProfile_SpaceBetween":
                        SProfile_SpaceBetween = Convert.ToInt16(config.Value);
                        break;

                    case "SProfile_DrawPlane":
                        // The value is a semicolon-separated list of single plane numbers or
                        // inclusive ranges "a-b". For example, "1;3-5;2" yields 1,3,4,5,2, which
                        // the Sort below turns into 1,2,3,4,5.
                        string[] planes = config.Value.ToString().Split(';');
                        foreach (string plane in planes)
                        {
                            // A leading minus splits as ["", "2"], so a negative number such as
                            // "-2" matches neither branch below and is skipped. An entry with two
                            // dashes yields three parts and is skipped too. An empty entry, such
                            // as after a trailing semicolon, is also dropped.
                            string[] parts = plane.Split('-');

                            if (parts.Length == 1 && parts[0] != "") SProfile_DrawPlane.Add(Convert.ToInt16(parts[0]));

                            if (parts.Length == 2 && parts[0] != "" && parts[1] != "")
                            {
                                // Both bounds are included. When the first bound is greater than
                                // the second, as in "5-3", the loop adds nothing. Overlapping
                                // entries are not merged, so "2;1-3" gives 1,2,2,3.
                                for (int n = Convert.ToInt16(parts[0]); n <= Convert.ToInt16(parts[1]); n++)
                                {
                                    SProfile_DrawPlane.Add(n);
                                }
                            }
                        }
                        // Sorting happens after every entry is parsed, so the order of entries in
                        // the string doesn't matter.
                        SProfile_DrawPlane.Sort();
                        break;

                    case "SProfile_ProfileTableSpace":
                        SProfile_ProfileTableSpace = Convert.ToDouble(config.Value);
                        break;

                    case "SProfile_InterpolationDraw":
                        SProfile_InterpolationDraw = Convert.ToBoolean(config.Value);
                        break;

                    case "SProfile_InterpolationDistance":
                        SProfile_InterpolationDistance = Convert.ToDouble(config.Value);
                        break;

                    case "SProfile_Cross":
                        SProfile_Cross = Convert.ToBoolean(config.Value);
                        break;
                    case "SProfile_Cross_BckInfo":
                        SProfile_Cross_BckInfo = Convert.ToString(config.Value);
                        break;

                    case "SProfile_Cross_BckInfoLayer":
                        SProfile_Cross_BckInfoLayer = Convert.ToString(config.Value);
                        break;

                    case "SProfile_Cross_BckInfoScale":
                        SProfile_Cross_BckInfoScale = Convert.ToDouble(config.Value);
                        break;

                    case "SProfile_Cross_BckInfoWFactor":
                        SProfile_Cross_BckInfoWFactor = Convert.ToDouble(config.Value);
                        break;


                    //GRILL
                    case "SProfileGrid_IntervalX":
                        SProfileGrid_IntervalX = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileGrid_IntervalX_Format":
                        SProfileGrid_IntervalX_Format = Convert.ToString(config.Value);
                        break;

                    case "SProfileGrid_IntervalY":
                        SProfileGrid_IntervalY = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileGrid_IntervalY_Format":
                        SProfileGrid_IntervalY_Format = Convert.ToString(config.Value);
                        break;

                    case "SProfileGrid_Layer":
                        SProfileGrid_Layer = Convert.ToString(config.Value);
                        break;

                    case "SProfileGrid_MarginTop":
                        SProfileGrid_MarginTop = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileGrid_MarginBottom":
                        SProfileGrid_MarginBottom = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileGrid_HText":
                        SProfileGrid_HText = Convert.ToDouble(config.Value);
                        break;

                    case "SProfileGrid_TextLayer":
                        SProfileGrid_TextLayer = Convert.ToString(config.Value);
                        break;

                    case "SProfileGrid_TextWidthFactor":
                        SProfileGrid_TextWidthFactor = Convert.ToDouble(config.Value);
                        break;

                    //BLOCKS

                    case "SProfileBlockID_Name":
                        SProfileBlockID_Name = Convert.ToString(config.Value);
                        break;

                    case "SProfileBlockID_Layer":
                        SProfileBlockID_Layer = Convert.ToString(config.Value);
                        break;

                    case "SProfileBlockID_Scale":
                        SProfileBlockID_Scale = Convert.ToDouble(config.Value);
                        break;

                    case "SProfileBlockID_WidthFactor":
                        SProfileBlockID_WidthFactor = Convert.ToDouble(config.Value);
                        break;

                    case "SProfileBlockInfo_Name":
                        SProfileBlockInfo_Name = Convert.ToString(config.Value);
                        break;

                    case "SProfileBlockInfo_Layer":
                        SProfileBlockInfo_Layer = Convert.ToString(config.Value);
                        break;

                    case "SProfileBlockInfo_Scale":
                        SProfileBlockInfo_Scale = Convert.ToDouble(config.Value);
                        break;

                    case "SProfileBlockInfo_WidthFactor":
                        SProfileBlockInfo_WidthFactor = Convert.ToDouble(config.Value);
                        break;


                    case "SProfileTable_Layer":
                        SProfileTable_Layer = Convert.ToString(config.Value);
                        break;

                    case "SProfileTable_HText":
                        SProfileTable_HText = Convert.ToDouble(config.Value);
                        break;

                    case "SProfileTable_WidthMinCol":
                        SProfileTable_WidthMinCol = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileTable_NumRows":
                        SProfileTable_NumRows = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileTable_WidthTitle":
                        SProfileTable_WidthTitle = Convert.ToInt16(config.Value);
                        break;

                    case "SProfileAxis_BlockName":
                        SProfileAxis_BlockName = Convert.ToString(config.Value);
                        break;

                    case "SProfileAxis_Layer":
                        SProfileAxis_Layer = Convert.ToString(config.Value);
                        break;


                    case "GralSetPropLayer":
                        GralSetPropLayer = Convert.ToBoolean(config.Value);
                        break;
                }

                
            }
            // This runs after the loop, so the ratio uses the final scales whatever order the
            // dictionary yields its keys in.
            SProfile_Box = ((double)SProfile_ScaleH / SProfile_ScaleV);
        }



    }


    /// <summary>
    /// Groups the profiles drawn in one plane, together with two parallel lists of lengths that
    /// callers append one at a time. NumPlane, the counts and MaxY/MinY are not computed here;
    /// callers must set them.
    /// </summary>
    public class Class_SPPlane
    {
        public List<double> ListLengthTable { get; set; }
        public List<double> ListLengthProfile { get; set; }
        public int NumPlane { get; set; }
        public int NumProfiles { get; set; }
        public int NumLinks { get; set; }
        public double MaxY { get; set; }
        public double MinY { get; set; }
        public List<Class_SProfile> Profiles { get; set; }

        public Class_SPPlane()
        {
            Profiles = new List<Class_SProfile>();
            ListLengthTable = new List<double>();
            ListLengthProfile = new List<double>();
        }
        /// <summary>
        /// Appends to ListLengthTable, the only list that TotalLenght sums.
        /// </summary>
        public void AddLengthTable(double mLength)
        {
            ListLengthTable.Add(mLength);
        }
        public void AddLengthProfile(double mLength)
        {
            ListLengthProfile.Add(mLength);
        }
        public void AddProfile(Class_SProfile profile)
        {
            Profiles.Add(profile);
        }


        /// <summary>
        /// Sums ListLengthTable only; ListLengthProfile is not included. An empty list returns 0,
        /// and [10.5, 20] returns 30.5.
        /// </summary>
        public double TotalLenght()
        {
            double length = 0;
            foreach (double l in ListLengthTable)
            {
                length += l;
            }
            return length;
        }

    }


    /// <summary>
    /// Manhole list that also tracks how many start links begin at each manhole, through the
    /// mutable NumStarts of the stored instance.
    /// </summary>
    public class Class_List_MH
    {
        public List<Class_SMH> ListMHs { get; set; }
        public Class_List_MH()
        {
            ListMHs = new List<Class_SMH>();
        }

        /// <summary>
        /// The first insert of an ID with addStartLink=true overwrites the caller's NumStarts with
        /// 1. A later call with the same ID and true increments the stored object, not the one
        /// passed in. With false, a duplicate is ignored and its data is discarded. An ID first
        /// added without the flag keeps the NumStarts it came with, so later flagged adds count up
        /// from that value.
        /// </summary>
        public void Add_MH(Class_SMH mh, bool addStartLink = false)
        {
            int mhIndex = ListMHs.FindIndex((item) => item.ID == mh.ID);
            if (mhIndex < 0) //no existe el la lista
            {
                if (addStartLink) mh.NumStarts = 1; //Agregamos 1 como punto de inicio
                ListMHs.Add(mh);
            }
            else
            {
                if (addStartLink)
                {
                    // The object changed is the one already in the list. Later calls to
                    // Get_ID_StartLink read this same instance.
                    Class_SMH mhtemp = ListMHs.FirstOrDefault(d => d.ID == mh.ID);
                    if (mhtemp != null)
                    {
                        mhtemp.NumStarts = mhtemp.NumStarts + 1; 
                    }
                }
            }
        }


        /// <summary>
        /// Builds a start-link identifier as the manhole ID, an underscore and its start count,
        /// then counts down, so the start links take the split nodes ID_n .. ID_1. An unknown
        /// idFrom comes back unchanged.
        /// </summary>
        public string Get_ID_StartLink(string idFrom)
        {
            Class_SMH mhtemp = ListMHs.FirstOrDefault(d => d.ID == idFrom);
            if (mhtemp != null)
            {
                // Example: with NumStarts 3 for "MH7", successive calls return "MH7_3", "MH7_2"
                // and "MH7_1". Further calls keep counting down to "MH7_0" and "MH7_-1", because
                // nothing stops at zero.
                idFrom = mhtemp.ID + "_" + mhtemp.NumStarts;
                mhtemp.NumStarts = mhtemp.NumStarts - 1; //next start
            }
            return idFrom;
        }

        /// <summary>
        /// Returns null when no manhole has that ID; callers must check before dereferencing.
        /// </summary>
        public Class_SMH GetMH_By_ID(string idMH)
        {
            return ListMHs.FirstOrDefault(d => d.ID == idMH);
        }
    }

    /// <summary>
    /// One drawn profile: an ordered run of links plus two lengths that callers fill in. Links keep
    /// the order in which AddLink was called.
    /// </summary>
    public class Class_SProfile
    {
        public double LengthProfile { get; set; }
        public double LengthTableProfile { get; set; }
        public List<Class_SLINK> Links { get; set; }

        public Class_SProfile()
        {
            Links = new List<Class_SLINK>();
        }
        public void AddLink(Class_SLINK link)
        {
            Links.Add(link);
        }
    }

    /// <summary>
    /// A pipe between two manholes, identified both by string IDs (ID_FROM/ID_TO) and by object
    /// references (MH_FROM/MH_TO). Nothing in this type keeps the two in step; callers set each
    /// pair.
    /// </summary>
    public class Class_SLINK
    {
        /// <summary>
        /// Cross points along the link, in the order in which AddCross was called. The list is
        /// created in the constructor, so it is empty rather than null on a new link.
        /// </summary>
        public List<Class_SCROSS> Cross { get; set; }
        public string ID { get; set; }
        public string ID_FROM { get; set; }
        public string ID_TO { get; set; }

        public bool START_LINK { get; set; }

        public bool VALIDATE_START_LINK { get; set; }
        public Class_SMH MH_FROM { get; set; }
        public Class_SMH MH_TO { get; set; }

        public string LayerTopo { get; set; }
        public string LayerProfile { get; set; }
        public double ElevationFrom { get; set; }
        public double ElevationTo { get; set; }
        public double InvertFrom { get; set; }
        public double InvertFromPseudo { get; set; }
        public double InvertTo { get; set; }
        public double Diameter { get; set; }
        public double Length { get; set; }
        public string Observation { get; set; }
        public double LengthTable { get; set; }

        /// <summary>
        /// Extra link properties keyed by name. It is initialised empty in the constructor, so
        /// AddPropLink can be called right away.
        /// </summary>
        public Dictionary<string, string> PropsLink { get; set; }
        public Class_SLINK()
        {
            PropsLink = new Dictionary<string, string>();
            Cross = new List<Class_SCROSS>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already present, so each property
        /// name can be added only once per link.
        /// </summary>
        public void AddPropLink(string mKey, string mValue)
        {
            PropsLink.Add(mKey, mValue);
        }

        public void AddCross(Class_SCROSS cross)
        {
            Cross.Add(cross);
        }
    }


    /// <summary>
    /// Link list keyed by ID: the first link added with a given ID wins, and later ones with the
    /// same ID are silently dropped.
    /// </summary>
    public class Class_SLINK_List
    {
        public List<Class_SLINK> ListLINKS { get; set; }
        public Class_SLINK_List()
        {
            ListLINKS = new List<Class_SLINK>();
        }
        public void Add_Link(Class_SLINK newLink)
        {
            int linkIndex = ListLINKS.FindIndex((item) => item.ID == newLink.ID);
            if (linkIndex < 0)
                ListLINKS.Add(newLink);
        }
        /// <summary>
        /// Returns null when no link matches idLink.
        /// </summary>
        public Class_SLINK GetLINK_By_ID(string idLink)
        {
            return ListLINKS.FirstOrDefault(d => d.ID == idLink);
        }
    }

    /// <summary>
    /// One point where something crosses a link, with its drawing block, coordinates, elevation and
    /// depth. The type only holds values; nothing in this file computes them.
    /// </summary>
    public class Class_SCROSS
    {
        public bool IsDrawCross { get; set; }
        public string IdCross { get; set; }
        public double Distance { get; set; }
        public string BlockName { get; set; }
        public string BlockLayer { get; set; }
        public double Diameter { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Elevation { get; set; }
        public double Depth { get; set; }
        public double InvertPipeProfile { get; set; }
        public string AttsBlockInfoCross { get; set; }
        public Class_SCROSS()
        {

        }
    }
    /// <summary>
    /// Manhole data. NumStarts is changed in place by Class_List_MH as start links are added and as
    /// their IDs are handed out. TotalStarts and NumLinksOut are not touched by code here.
    /// </summary>
    public class Class_SMH
    {
        public string ID { get; set; }
        public string Type_Element { get; set; }
        public int NumStarts { get; set; }
        public int TotalStarts { get; set; }
        public int NumLinksOut { get; set; }
        public double RIM_Elevation { get; set; }
        public double INVERT_Elevation { get; set; }
        public double MaxDepth { get; set; }
        public double DiameterMH { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public string BlockProfile_Name { get; set; }
        public string BlockProfile_Layer { get; set; }
        public string[] BlockProfileInfo_Att { get; set; }
        public Class_SMH()
        {

        }
    }


    /// <summary>
    /// Plain manhole list that ignores repeated IDs. Unlike Class_List_MH, it does no start
    /// counting, so NumStarts is left as supplied.
    /// </summary>
    public class Class_SMH_List
    {
        public List<Class_SMH> listMH { get; set; }
        public Class_SMH_List()
        {
            listMH = new List<Class_SMH>();
        }
        /// <summary>
        /// Keeps the first manhole added for each ID; later objects with the same ID are not merged
        /// in.
        /// </summary>
        public void Add_MH(Class_SMH newMH)
        {
            int mhIndex = listMH.FindIndex((item) => item.ID == newMH.ID);
            if (mhIndex < 0)
                listMH.Add(newMH);
        }
        public Class_SMH GetMH_By_ID(string idMH)
        {
            return listMH.FirstOrDefault(d => d.ID == idMH);
        }
    }

    /// <summary>
    /// Inflow records for start links, kept unique by ID in the same first-one-wins way as the
    /// other lists.
    /// </summary>
    public class Class_SWMM_List_Flow_StartLink
    {
        public List<Class_SWMM_Flow_StartLink> ListFlowStartLink { get; set; }
        public Class_SWMM_List_Flow_StartLink()
        {
            ListFlowStartLink = new List<Class_SWMM_Flow_StartLink>();
        }
        public void Add_FlowStartLink(Class_SWMM_Flow_StartLink flowStartLink)
        {
            int flowIndex = ListFlowStartLink.FindIndex((item) => item.ID == flowStartLink.ID);
            if (flowIndex < 0)
                ListFlowStartLink.Add(flowStartLink);
        }
        /// <summary>
        /// Returns null when no record matches idLink.
        /// </summary>
        public Class_SWMM_Flow_StartLink Get_FlowStartLink(string idLink)
        {
            return ListFlowStartLink.FirstOrDefault(d => d.ID == idLink);
        }
    }

    /// <summary>
    /// Inflow values and the names of the patterns and time series attached to one start link. The
    /// four DWF_BASELINE_PATT entries are separate properties rather than a collection, so callers
    /// address each one by name.
    /// </summary>
    public class Class_SWMM_Flow_StartLink
    {
        public string ID { get; set; }
        public double INFLOW_BASELINE { get; set; }
        public double DWF_BASELINE { get; set; }
        public double INFLOW_SCALE_FACTOR {get;set;}
       
        public string INFLOW_BASELINE_PATT { get; set; }
       
        public string INFLOW_TIMESERIES { get; set; }

        
        
        public string DWF_BASELINE_PATT1 { get; set; }
        public string DWF_BASELINE_PATT2 { get; set; }
        public string DWF_BASELINE_PATT3 { get; set; }
        public string DWF_BASELINE_PATT4 { get; set; }
      
        public Class_SWMM_Flow_StartLink()
        {
        }
    }
}
