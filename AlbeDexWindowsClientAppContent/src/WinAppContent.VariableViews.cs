/*
 * Keeps the client's cached tag and variable grid data current by asking the configuration object
 * only for what has changed. Each Get method builds parallel arrays of IDs, timestamps and changed
 * flags for its own set of change keys. It passes those arrays, along with a flag saying whether
 * the local group already holds an ID order, to the matching m_TheConfigObj call. It then applies
 * the returned DataTables in a fixed order: units, then tags, then models, then the view's own
 * rows. When the view's own table comes back null, the ID list is rebuilt locally instead; every
 * method reports failure as a non-empty string tagged with the routine name and disposes every
 * table it received.
 */
using AOLUtils;
using System;
using System.Data;
using System.Reflection;

namespace AlbeDex.WindowsClientAppContent
{
   public partial class WinAppContent : ClientAppContent, IWinAppContent, IAppContentBase
   {
      /// <summary>
      /// Fills the manual-input tag view for one order slot and returns an error string, which is
      /// empty on success; sTIDs receives the resulting tag ID list. The steps run in this order:
      /// build change arrays for the listed tag keys, read the cached order, fetch from the
      /// configuration object, apply units, then either rebuild the order locally or merge the
      /// returned rows and commit the timestamps.
      /// </summary>
      public string GetManual(Int16 iOrderIndex, Int16 TagTypes, 
         string sFilter, out string sTIDs)
      {
         // e is the only error channel: each step below assigns its result here, and any non-empty
         // value jumps straight to Exit, which skips every later step.
         string e = "";
         DataTable dsCMTags = null;
         DataTable dsUnits = null;
         // Assigned before the try so the out parameter is defined even when an early step fails
         // or throws.
         sTIDs = "";

         try
         {
            // The units cache has its own timestamp slot, looked up by key; its value travels by
            // ref through the configuration call and comes back as the value to store.
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iTIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;
            // Produces three parallel arrays, one entry per listed key, in the order the keys
            // appear. The timestamps array is later passed by ref to the configuration object, so
            // the two calls must agree on this key order.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Tag_Added", // added to skip first call on new tags
               "Tag_Deleted", // added to skip first call on deleted tags
               "Tags_TagName", 
               "Tags_Description", 
               "Tags_SourceUnits", 
               "Tags_ManualInputValue", 
               "Tags_UnitType",         
               "Tags_TagType", 
               "Tags_ManualInputValueString",
               "Tags_PhysicalTypeDisplayName"   
               },
               out iTIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // The cached ID order for this slot doubles as the output when the fetch succeeds. An
            // empty string sets bCall false, telling the configuration object that the client has
            // nothing cached for this slot.
            sTIDs = TheProjInfo.theTagGroup.GetOrder(iOrderIndex);
            Boolean bCall = sTIDs.Length > 0;

            // timestamps_changed and timestamp_last_time are passed by ref, so after this call
            // they hold whatever values the configuration object wrote back. The steps that follow
            // store those values rather than the ones read above.
            e = m_TheConfigObj.GetManual(Pw, bCall, ref timestamps_changed,
               iOrderIndex, out dsCMTags,
               ref timestamp_last_time, out dsUnits);
            if (e.Length > 0) goto Exit;

            // Runs before the dsCMTags null check, so units and their timestamp are refreshed even
            // on the path that rebuilds the order locally.
            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;

            if (dsCMTags == null) // no data comes back. client needs to refresh
            {
               // Rebuilds sTIDs from the group using TagTypes and sFilter. Jumping to Exit skips
               // SetChangedArray and the timestamp commit, so the tag key timestamps stay as they
               // were before this call.
               e = TheProjInfo.theTagGroup.GetOrderEx(
                  iOrderIndex, TagTypes, sFilter, out sTIDs);
               goto Exit;
            }

            // Derives the changed flags from the IDs and the timestamps returned by the fetch;
            // bChanged is passed by ref and is what SetManual and the final commit read.
            e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;

            // Merges the returned rows into the tag group, filtered by TagTypes and sFilter, and
            // replaces sTIDs with the ID list it produces.
            e = TheProjInfo.theTagGroup.SetManual(iOrderIndex, TagTypes,
               sFilter, bChanged, dsCMTags, out sTIDs);
            if (e.Length > 0) goto Exit;

            // Runs last and only after SetManual succeeds. If any earlier step fails or throws,
            // the recorded timestamps are left untouched, so the next call compares against the
            // same values.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iTIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            // An exception becomes an ordinary error string carrying the stack trace, so callers
            // only ever check the returned string.
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Reached by every path, including success, each goto and the catch block, so the cleanup
      // below always runs.
      Exit:
         if (dsCMTags != null)
         {
            // Rows are cleared before Dispose. The local is set to null afterwards so the table
            // cannot be touched again.
            dsCMTags.Clear();
            dsCMTags.Dispose();
            dsCMTags = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         // Appends the class name and the method signature from reflection, so an error from
         // GetManual ends with a line that starts with Routine=WinAppContent. followed by the
         // method's signature text.
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }

      /// <summary>
      /// Shortest overload: no model filter (0) and bGetAllIDs false. It supplies the configuration
      /// object, Pw and m_ClientFolder to the base implementation.
      /// </summary>
      public string GetRSForAVariablesView(VarTableView xVarTableView,
         Int16 iOrderIndex, out string sVIDs)
      {
         return base.GetRSForAVariablesView(m_TheConfigObj, Pw, xVarTableView,
            iOrderIndex, 0, false, out sVIDs, m_ClientFolder);
      }
      /// <summary>
      /// Same as the shortest overload, but the caller chooses bGetAllIDs; the model filter stays
      /// 0.
      /// </summary>
      public string GetRSForAVariablesView(VarTableView xVarTableView,
         Int16 iOrderIndex, Boolean bGetAllIDs, out string sVIDs)
      {
         return base.GetRSForAVariablesView(m_TheConfigObj, Pw, xVarTableView, iOrderIndex,
            0, bGetAllIDs, out sVIDs, m_ClientFolder);
      }
      /// <summary>
      /// Passes the caller's model filter with bGetAllIDs false. The int parameter is what tells
      /// this overload apart from the Boolean one above.
      /// </summary>
      public string GetRSForAVariablesView(VarTableView xVarTableView,
        Int16 iOrderIndex, int iMIDFIlter, out string sVIDs)
      {
         return base.GetRSForAVariablesView(m_TheConfigObj, Pw, xVarTableView, iOrderIndex,
            iMIDFIlter, false, out sVIDs, m_ClientFolder);
      }
      /// <summary>
      /// Full form; every other overload forwards the same arguments with defaults filled in for
      /// the model filter and bGetAllIDs.
      /// </summary>
      public string GetRSForAVariablesView(VarTableView xVarTableView,
         Int16 iOrderIndex, int iMIDFIlter, Boolean bGetAllIDs, out string sVIDs)
      {
         return base.GetRSForAVariablesView(m_TheConfigObj, Pw, xVarTableView, iOrderIndex,
            iMIDFIlter, bGetAllIDs, out sVIDs, m_ClientFolder);
      }

      /// <summary>
      /// Fills the variable spec view for one order slot, optionally restricted to model iMID and
      /// sFilter, and puts the resulting variable ID list in sVIDs. It tracks three change sets at
      /// once: tags, models and the listed variable keys. Each set's timestamps go to the
      /// configuration call by ref, and each returned table is merged in a fixed order.
      /// </summary>
      public string GetVarGSpec(Int16 iOrderIndex, int iMID, string sFilter,
            out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsTags = null;
         DataTable dsModels = null;
         DataTable dsUnits = null;
         // Set before the try so sVIDs is defined on every exit path.
         sVIDs = "";

         try
         {
            // Units timestamp slot, handled exactly as in GetManual: read here, round-tripped by
            // ref, then stored by UpdateUnitsAndTimestamp.
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iTIDs_changed;
            double[] timestamps_changed_tags;
            bool[] bChangedTags;

            Int16[] iMIDs_changed;
            double[] timestamps_changed_models;
            bool[] bChangedModels;

            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;
            // Tag change arrays come from a shared helper rather than a key list here, so the tag
            // keys are the same for every variable view that shows tags.
            e = GetIndexTimestampChangedArraysForTag(
               out iTIDs_changed, out timestamps_changed_tags, out bChangedTags);
            if (e.Length > 0) goto Exit;

            // Model change arrays likewise come from a shared helper; they feed the dsModels merge
            // below.
            e = AOLSystemHelper.GetArraysForModelList(
               out iMIDs_changed, out timestamps_changed_models, out bChangedModels);
            if (e.Length > 0) goto Exit;

            // The key order fixes the layout of timestamps_changed, which goes by ref to
            // GetVarGSpec, and of bChanged, which SetVarGSpec reads.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Variable_Added", // added to skip first call on new variables
               "Variable_Deleted", // added to skip first call on deleted variables
               "Variables_Name", 
               "Variables_Description",       
               "Variables_PhysicalTypeDisplayName",       
               "Variables_VarUnitsType", 
               "Variables_VariableUnits", 
               "Variables_SourceTag", "Variables_AltSourceTag", "Variables_Critical",

               "Variables_MeasProcFlag", "Variables_ParameterPair",
               "Variables_SecMeas", "Variables_PairedTo", "Variables_AlternateTo", 
               "Variables_UnitsInModel", "Variables_SpecType", 
               "Variables_SourceTagType", "Variables_TargetTag", "Variables_RTOResultsValue",
               "Variables_VariableType", "Variables_MID"
               },
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // A non-empty cached order sets bCall true; an empty one tells the configuration
            // object that this slot has nothing cached.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;

            // All three timestamp arrays and the units timestamp are passed by ref. Each of the
            // four tables may come back null, and each is handled separately below.
            e = m_TheConfigObj.GetVarGSpec(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamp_last_time,
               out dsUnits,
               ref timestamps_changed_tags, out dsTags,
               ref timestamps_changed_models,
               out dsModels);
            if (e.Length > 0) goto Exit;

            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;

            // A null dsTags skips the whole tag merge, so the tag timestamps are not updated on
            // this call.
            if (dsTags != null)
            {
               // The changed flags must be recomputed from the timestamps returned by the fetch
               // before the tag list can be updated with them.
               e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed_tags, ref bChangedTags);
               if (e.Length > 0) goto Exit;

               e = UpdateTagListAndTimestamp(iTIDs_changed, timestamps_changed_tags, bChangedTags,
                  dsTags);
               if (e.Length > 0) goto Exit;
            }
            // The model merge follows the same pattern as the tag merge and is independent of it:
            // either, both or neither may run.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iMIDs_changed, timestamps_changed_models, ref bChangedModels);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(iMIDs_changed, timestamps_changed_models, bChangedModels,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // Tags, models and units have already been applied when this check runs, so they stay
            // refreshed even when the variable rows have to be rebuilt locally.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               // Rebuilds sVIDs locally from iMID and sFilter. The variable key timestamps are
               // left uncommitted on this path.
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;

            // Merges the returned variable rows, filtered by iMID and sFilter, and writes the
            // resulting ID list to sVIDs.
            e = TheProjInfo.theVarGroup.SetVarGSpec(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // Runs only after every merge succeeds, so a failure anywhere earlier leaves the
            // variable key timestamps for the next call to compare against.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            // Exceptions are turned into the same string result as ordinary failures.
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Disposes all four tables, in any mix of null and non-null, whichever exit path was taken.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         if (dsTags != null)
         {
            dsTags.Clear();
            dsTags.Dispose();
            dsTags = null;
         }
         // Tags the error with the class and method signature from reflection; a successful call
         // returns the empty string unchanged.
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }

      /// <summary>
      /// Fills the variable backup view: defaults, overrides, parameters and the bad-data flag
      /// listed below. It uses the same fetch-and-merge sequence as GetVarGSpec, but it tracks only
      /// models and variable keys, so no tag table is fetched or merged.
      /// </summary>
      public string GetVarGBackUp(Int16 iOrderIndex, int iMID, string sFilter,
         out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsModels = null;
         DataTable dsUnits = null;
         sVIDs = "";

         try
         {
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;

            Int16[] iVIDs_changedBU;
            double[] timestamps_changed_BU;
            bool[] bChangedBU;
            // These arrays come from the model-list helper and feed only the dsModels merge, not
            // the variable rows.
            e = AOLSystemHelper.GetArraysForModelList(
               out iVIDs_changedBU, out timestamps_changed_BU, out bChangedBU);
            if (e.Length > 0) goto Exit;

            // Variable keys for this view; their order defines timestamps_changed and bChanged for
            // GetVarGBackUp and SetVarGBackUp.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Variable_Added", // added to skip first call on new variables
               "Variable_Deleted", // added to skip first call on deleted variables
               "Variables_Name", 
               "Variables_PhysicalTypeDisplayName", 
               "Variables_VarUnitsType", 
               "Variables_VariableUnits", "Variables_BadDataFlag",
               "Variables_DefaultValue", "Variables_DefaultCharVal",
               "Variables_OverrideFlag", "Variables_OverrideValue",
               "Variables_ParamFlag", "Variables_ParamValue",
               "Variables_VariableType", "Variables_MID"
               },
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;
            // An empty cached order sets bCall false for the configuration call below.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;

            // Passes the variable, units and model timestamps by ref, with no tag arguments.
            // dsVars, dsUnits and dsModels may each come back null.
            e = m_TheConfigObj.GetVarGBackUp(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamp_last_time,
               out dsUnits,
               ref timestamps_changed_BU,
               out dsModels);
            if (e.Length > 0) goto Exit;

            // Units are stored before the null check on dsVars, as in the other views.
            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;
            // The model merge is skipped entirely when dsModels is null, which leaves the model
            // timestamps as they were.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iVIDs_changedBU, 
                  timestamps_changed_BU, ref bChangedBU);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(
                  iVIDs_changedBU, timestamps_changed_BU, bChangedBU,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // Falls back to rebuilding sVIDs locally. The variable timestamps are not committed on
            // this path.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;

            // Applies the backup columns for the changed rows and produces the filtered ID list.
            e = TheProjInfo.theVarGroup.SetVarGBackUp(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // Committed last, so any failure earlier in the try block leaves the variable
            // timestamps unchanged.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            // The exception is reported through the return value like any other failure.
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Only three tables exist in this view; each is cleared, disposed and dropped if it was
      // received.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         // Adds the routine name so the caller can tell which view's refresh failed.
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }
      /// <summary>
      /// Fills the variable bounds view: the four bound tags and flags, step settings and
      /// optimisation-case limits. It uses the same three change sets and the same merge order as
      /// GetVarGSpec, differing only in the variable keys and in the configuration and group calls.
      /// </summary>
      public string GetVarGBounds(Int16 iOrderIndex, int iMID, string sFilter,
         out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsTags = null;
         DataTable dsModels = null;
         DataTable dsUnits = null;
         sVIDs = "";

         try
         {
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iTIDs_changed;
            double[] timestamps_changed_tags;
            bool[] bChangedTags;

            Int16[] iMIDs_changed;
            double[] timestamps_changed_models;
            bool[] bChangedModels;

            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;
            // Tag change arrays from the shared tag helper, matching the other tag-aware views.
            e = GetIndexTimestampChangedArraysForTag(
               out iTIDs_changed, out timestamps_changed_tags, out bChangedTags);
            if (e.Length > 0) goto Exit;

            // Model change arrays for the dsModels merge.
            e = AOLSystemHelper.GetArraysForModelList(
               out iMIDs_changed, out timestamps_changed_models, out bChangedModels);
            if (e.Length > 0) goto Exit;

            // Bounds-specific keys; the timestamps array follows this order into GetVarGBounds and
            // SetVarGBounds.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Variable_Added", // added to skip first call on new variables
               "Variable_Deleted", // added to skip first call on deleted variables
               "Variables_Name", 
               "Variables_PhysicalTypeDisplayName", 
               "Variables_VarUnitsType", 
               "Variables_VariableUnits", 
               "Variables_BoundsUpper1Tag", "Variables_BoundsUpper1Flag", 
               "Variables_BoundsUpper2Tag", "Variables_BoundsUpper2Flag", 
               "Variables_BoundsLower1Tag", "Variables_BoundsLower1Flag", 
               "Variables_BoundsLower2Tag", "Variables_BoundsLower2Flag", 

               "Variables_Step", "Variables_StepCase",
               "Variables_OptCaseValidityLowerLimit",
               "Variables_OptCaseValidityUpperLimit",
               "Variables_VariableType", "Variables_MID"
               },
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // The cached order decides bCall; the method always calls the configuration object,
            // whether the order is empty or not.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;

            // The same four-table fetch as the spec view, with every timestamp array passed by
            // ref.
            e = m_TheConfigObj.GetVarGBounds(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamp_last_time,
               out dsUnits,
               ref timestamps_changed_tags, out dsTags,
               ref timestamps_changed_models,
               out dsModels);
            if (e.Length > 0) goto Exit;

            // Units are stored first, before any branch on the other tables.
            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;

            // Tags are merged only when the fetch returned a tag table.
            if (dsTags != null)
            {
               e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed_tags, ref bChangedTags);
               if (e.Length > 0) goto Exit;

               e = UpdateTagListAndTimestamp(iTIDs_changed, timestamps_changed_tags, bChangedTags,
                  dsTags);
               if (e.Length > 0) goto Exit;
            }
            // Models are merged only when the fetch returned a model table.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iMIDs_changed, timestamps_changed_models, ref bChangedModels);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(iMIDs_changed, timestamps_changed_models, bChangedModels,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // With no variable rows returned, the ID list is rebuilt locally from iMID and
            // sFilter, and the variable timestamps are left uncommitted.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            // The variable changed flags are derived only on the full-merge path.
            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;
            // Writes the bounds columns for the changed rows and returns the filtered ID list in
            // sVIDs.
            e = TheProjInfo.theVarGroup.SetVarGBounds(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // This commit runs last, only after the merge succeeds.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            // The exception message and stack trace become the return value.
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Cleans up all four possible tables on every path.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         if (dsTags != null)
         {
            dsTags.Clear();
            dsTags.Dispose();
            dsTags = null;
         }
         // Adds the reflected routine name to any error.
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }

      /// <summary>
      /// Fills the variable-to-tag link view. Unlike the other variable views it tracks no units:
      /// its key list comes from a helper instead of an inline array, and only the variable, tag
      /// and model tables are fetched.
      /// </summary>
      public string GetVTLinks(Int16 iOrderIndex, int iMID, string sFilter,
            out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsTags = null;
         DataTable dsModels = null;
         sVIDs = "";

         try
         {
            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;

            Int16[] iTIDs_changed;
            double[] timestamps_changed_tags;
            bool[] bChangedTags;

            Int16[] iMIDs_changed;
            double[] timestamps_changed_models;
            bool[] bChangedModels;
            // Tag and model change arrays are built first, the same way as in the other tag-aware
            // views.
            e = GetIndexTimestampChangedArraysForTag(
               out iTIDs_changed, out timestamps_changed_tags, out bChangedTags);
            if (e.Length > 0) goto Exit;

            e = AOLSystemHelper.GetArraysForModelList(
               out iMIDs_changed, out timestamps_changed_models, out bChangedModels);
            if (e.Length > 0) goto Exit;

            // The variable keys for this view come from a helper; if that helper fails, no change
            // arrays are built and the method exits.
            string[] sKeys = null;
            e = AOLSystemHelper.GetKeyArrayForVTLink(out sKeys);
            // Compared with "" rather than by length; for a non-null string the result is the
            // same.
            if (e != "") goto Exit;

            // sKeys fixes the order of timestamps_changed and bChanged for GetVTLinks and
            // SetVTLinks.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               sKeys,
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // As elsewhere, bCall is false only when this slot has no cached order.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;

            // There are no units arguments: only the variable, tag and model timestamps go by ref.
            e = m_TheConfigObj.GetVTLinks(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamps_changed_tags,
               out dsTags,
               ref timestamps_changed_models, out dsModels);
            if (e.Length > 0) goto Exit;

            // Because this view has no units step, the tag merge is the first thing applied after
            // the fetch.
            if (dsTags != null)
            {
               e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed_tags, ref bChangedTags);
               if (e.Length > 0) goto Exit;

               e = UpdateTagListAndTimestamp(iTIDs_changed, timestamps_changed_tags, bChangedTags,
                  dsTags);
               if (e.Length > 0) goto Exit;
            }
            // Models are merged independently of tags and only when a table came back.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iMIDs_changed, timestamps_changed_models, ref bChangedModels);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(iMIDs_changed, timestamps_changed_models, bChangedModels,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // Falls back to rebuilding sVIDs locally after any tag and model merges have already
            // run.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;

            // Merges the link columns for the changed variables and produces the filtered ID list.
            e = TheProjInfo.theVarGroup.SetVTLinks(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // Committed only after SetVTLinks succeeds.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Three tables, no units, so only these are cleaned up.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         if (dsTags != null)
         {
            dsTags.Clear();
            dsTags.Dispose();
            dsTags = null;
         }
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }
      /// <summary>
      /// Fills the optimiser-input view: start position, the optimiser and control values with
      /// their flags, off-state actions, pairings and the weight tag. It follows the same sequence
      /// as GetVarGSpec with its own key list and its own configuration and group calls.
      /// </summary>
      public string GetVarGOptIn(Int16 iOrderIndex, int iMID, string sFilter,
            out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsTags = null;
         DataTable dsModels = null;
         DataTable dsUnits = null;
         sVIDs = "";

         try
         {
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iTIDs_changed;
            double[] timestamps_changed_tags;
            bool[] bChangedTags;

            Int16[] iMIDs_changed;
            double[] timestamps_changed_models;
            bool[] bChangedModels;

            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;
            e = GetIndexTimestampChangedArraysForTag(
               out iTIDs_changed, out timestamps_changed_tags, out bChangedTags);
            if (e.Length > 0) goto Exit;

            e = AOLSystemHelper.GetArraysForModelList(
               out iMIDs_changed, out timestamps_changed_models, out bChangedModels);
            if (e.Length > 0) goto Exit;

            // Optimiser-input keys; their order defines the arrays passed to GetVarGOptIn and read
            // by SetVarGOptIn.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Variable_Added", // added to skip first call on new variables
               "Variable_Deleted", // added to skip first call on deleted variables
               "Variables_Name", 
               "Variables_PhysicalTypeDisplayName", 
               "Variables_VarUnitsType", 
               "Variables_VariableUnits", 
               "Variables_StartPosition", 
               "Variables_OptDV", "Variables_OptDVFlag",
               "Variables_CtrlDV1", "Variables_CtrlDV1Flag",
               "Variables_CtrlDV2", "Variables_CtrlDV2Flag",
               "Variables_CtrlDV3", "Variables_CtrlDV3Flag",
               "Variables_ActionForOffOptOnCtrl", "Variables_ActionForOffOptOffCtrl",
               "Variables_ManipulatedPair", "Variables_ControlledPair",

               "Variables_WeightTag",
               "Variables_VariableType", "Variables_MID"
               },
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // A non-empty cached order sets bCall true; an empty one sets it false, and the fetch
            // runs either way.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;

            // The same by-ref timestamp arrays and four possible tables as the spec and bounds
            // views.
            e = m_TheConfigObj.GetVarGOptIn(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamp_last_time,
               out dsUnits,
               ref timestamps_changed_tags, out dsTags,
               ref timestamps_changed_models,
               out dsModels);
            if (e.Length > 0) goto Exit;

            // The units timestamp is stored here, whether or not dsVars is null.
            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;

            // Tag merge, as in the other tag-aware views.
            if (dsTags != null)
            {
               e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed_tags, ref bChangedTags);
               if (e.Length > 0) goto Exit;

               e = UpdateTagListAndTimestamp(iTIDs_changed, timestamps_changed_tags, bChangedTags,
                  dsTags);
               if (e.Length > 0) goto Exit;
            }
            // Model merge, as in the other views.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iMIDs_changed, timestamps_changed_models, ref bChangedModels);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(iMIDs_changed, timestamps_changed_models, bChangedModels,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // Local rebuild path; it leaves the variable timestamps unchanged.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;
            // Writes the optimiser-input columns and sets sVIDs from the filtered group.
            e = TheProjInfo.theVarGroup.SetVarGOptIn(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // The final commit runs only when every earlier step has succeeded.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // All received tables are disposed on every path.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         if (dsTags != null)
         {
            dsTags.Clear();
            dsTags.Dispose();
            dsTags = null;
         }
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }
      /// <summary>
      /// Fills the optimiser-output view: results, moves, target and look-ahead values, active
      /// constraints and shadow prices. It uses the same three change sets and the same merge order
      /// as the other tag-aware variable views.
      /// </summary>
      public string GetVarGOptOut(Int16 iOrderIndex, int iMID, string sFilter,
            out string sVIDs)
      {
         string e = "";
         Boolean bCall;

         DataTable dsVars = null;
         DataTable dsTags = null;
         DataTable dsModels = null;
         DataTable dsUnits = null;
         sVIDs = "";

         try
         {
            Int16 iIDex = AOLSystemHelper.GetCfgTimeStampIndex("Units");
            double timestamp_last_time = AOLSystemHelper.GetCfgTimeStampByIndex(iIDex);

            Int16[] iTIDs_changed;
            double[] timestamps_changed_tags;
            bool[] bChangedTags;

            Int16[] iMIDs_changed;
            double[] timestamps_changed_models;
            bool[] bChangedModels;

            Int16[] iVIDs_changed;
            double[] timestamps_changed;
            bool[] bChanged;
            e = GetIndexTimestampChangedArraysForTag(
               out iTIDs_changed, out timestamps_changed_tags, out bChangedTags);
            if (e.Length > 0) goto Exit;

            e = AOLSystemHelper.GetArraysForModelList(
               out iMIDs_changed, out timestamps_changed_models, out bChangedModels);
            if (e.Length > 0) goto Exit;
            
            // Optimiser-output keys; the timestamps array keeps this order through GetVarGOptOut
            // and SetVarGOptOut.
            e = AOLSystemHelper.GetIndexTimestampChangedArraysByKeyArray(
               new string[]
               {
               "Variable_Added", // added to skip first call on new variables
               "Variable_Deleted", // added to skip first call on deleted variables
               "Variables_Name", 
               "Variables_PhysicalTypeDisplayName", 
               "Variables_VarUnitsType", 
               "Variables_VariableUnits", 

               "Variables_RTOResultsValue", "Variables_RTOResultsMove",
               "Variables_TargetTag", "Variables_LookAheadResult",
               "Variables_FullCaseOutTag", "Variables_ActiveConstraint",
               "Variables_ShadowPrice",
               "Variables_VariableType", "Variables_MID"
               },
               out iVIDs_changed, out timestamps_changed, out bChanged);
            if (e.Length > 0) goto Exit;

            // The cached order sets bCall and stays in sVIDs if the method exits before a later
            // step reassigns it.
            sVIDs = TheProjInfo.theVarGroup.GetOrder(iOrderIndex);
            bCall = sVIDs.Length > 0;
            // All four tables may come back null; each branch below checks its own table.
            e = m_TheConfigObj.GetVarGOptOut(Pw, bCall, iOrderIndex,
               ref timestamps_changed, out dsVars,
               ref timestamp_last_time,
               out dsUnits,
               ref timestamps_changed_tags, out dsTags,
               ref timestamps_changed_models,
               out dsModels);
            if (e.Length > 0) goto Exit;

            // Units are stored before the other tables are examined.
            e = UpdateUnitsAndTimestamp(iIDex, timestamp_last_time,
               dsUnits);
            if (e.Length > 0) goto Exit;

            // The tag merge runs only when the fetch returned tag rows.
            if (dsTags != null)
            {
               e = AOLSystemHelper.SetChangedArray(iTIDs_changed, timestamps_changed_tags, ref bChangedTags);
               if (e.Length > 0) goto Exit;

               e = UpdateTagListAndTimestamp(iTIDs_changed, timestamps_changed_tags, bChangedTags,
                  dsTags);
               if (e.Length > 0) goto Exit;
            }
            // The model merge runs only when the fetch returned model rows.
            if (dsModels != null)
            {
               e = AOLSystemHelper.SetChangedArray(iMIDs_changed, timestamps_changed_models, ref bChangedModels);
               if (e.Length > 0) goto Exit;

               e = UpdateModelListAndTimestamp(iMIDs_changed, timestamps_changed_models, bChangedModels,
                  dsModels);
               if (e.Length > 0) goto Exit;
            }
            // No variable rows came back, so sVIDs is rebuilt locally from iMID and sFilter.
            if (dsVars == null) // no data comes back. client needs to refresh
            {
               e = TheProjInfo.theVarGroup.GetOrderEx(iOrderIndex, iMID, sFilter, out sVIDs);
               goto Exit;
            }

            e = AOLSystemHelper.SetChangedArray(iVIDs_changed, timestamps_changed, ref bChanged);
            if (e.Length > 0) goto Exit;
            // Applies the output columns for changed variables and produces the ID list.
            e = TheProjInfo.theVarGroup.SetVarGOptOut(iOrderIndex, bChanged, dsVars, iMID,
               sFilter, out sVIDs);
            if (e.Length > 0) goto Exit;

            // Committed last, so a failure before this point leaves the variable timestamps for
            // the next call.
            e = AOLSystemHelper.UpdateTimestamsByChangedArray(iVIDs_changed,
               timestamps_changed, bChanged);
         }
         catch (Exception ex)
         {
            // Exceptions surface as the returned error text.
            e = ex.Message + "\r\n" + ex.StackTrace;
         }
      // Cleanup covers the variable, units, model and tag tables.
      Exit:
         if (dsVars != null)
         {
            dsVars.Clear();
            dsVars.Dispose();
            dsVars = null;
         }
         if (dsUnits != null)
         {
            dsUnits.Clear();
            dsUnits.Dispose();
            dsUnits = null;
         }
         if (dsModels != null)
         {
            dsModels.Clear();
            dsModels.Dispose();
            dsModels = null;
         }
         if (dsTags != null)
         {
            dsTags.Clear();
            dsTags.Dispose();
            dsTags = null;
         }
         // An empty e is returned as is; a failure gets the routine name appended.
         if (e.Length > 0)
            e += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
               MethodBase.GetCurrentMethod().ToString();
         return e;
      }
   }
}
