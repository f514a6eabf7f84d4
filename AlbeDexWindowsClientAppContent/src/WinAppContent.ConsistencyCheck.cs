using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using AOLLocalization;
using BelneLia.AspenCxs;

namespace AlbeDex.WindowsClientAppContent
{
	#region WinAppContent Summary
	/// <summary>
	/// Implements IWinAppContent.
	/// </summary>
	#endregion
	public partial class WinAppContent : AOLUtils.ClientAppContent, AOLUtils.IWinAppContent, AOLUtils.IAppContentBase
	{
		#region Public Interfaces
		 
		/// <summary>Delete rows from Snapshots by SnapshotID and their related files,
		/// reset PreRunSnapshotID in the ResultSets referencing them, and
		/// update the appropriate config DB change timestamp. Post-run snapshots
		/// are not deleted; their names are returned in lstPostRunSnapshotName.</summary> 
		/// <param name="arrSnapshotID">An array of SnapshotIDs.</param>  
		/// <returns>""</returns> 
		public string DeleteSnapshots (String[] arrSnapshotID, out List<string> lstPostRunSnapshotName)
		{ 
			string sRtn = "" ; 
			string sTemp = "" ;
			string[] arrCmds ;
			List<string> lstCmds ;
			short[] arrCtrThreshes;
			List<short> lstCtrThreshes;
			string[] arrSnapshotName ; 
			SnapshotsGroup theSnapshotsGroup ;
			Snapshot aSnapshot ;

			ResultSetsGroup theResultSetsGroup ; 
			Int16 nSnapshotDeletedIndex  ;
			Int16 nResultSet_PreRunSnapshotIDIndex ;
			bool toSync = false;
			lstPostRunSnapshotName = new List<string>();
			try
			{
				arrSnapshotName = new string[arrSnapshotID.Length];
				sRtn = this.CompleteSnapshotUpdate () ; 
				if(sRtn != "")
				{
					goto Fail;
				}
				sRtn = this.CompleteResultSetUpdate () ; 
				if(sRtn != "")
				{
					goto Fail;
				}
				theSnapshotsGroup = this.TheProjInfo.theSnapshotsGroup ; 
				theResultSetsGroup = this.TheProjInfo.theResultSetsGroup ; 
				nSnapshotDeletedIndex = AOLSystemHelper.GetCfgTimeStampIndex ("Snapshot_Deleted") ;
				nResultSet_PreRunSnapshotIDIndex = AOLSystemHelper.GetCfgTimeStampIndex("ResultSets_PreRunSnapshotID") ;
				lstCmds = new List<string>() ;
				lstCtrThreshes = new List<short>() ;
				for (int i = 0 ; i < arrSnapshotID.Length ; i ++)
				{
					lstCmds.Clear() ;
					lstCtrThreshes.Clear() ;
					int nSnapshotID = Int32.Parse(arrSnapshotID[i]);
					aSnapshot = theSnapshotsGroup.dicSnapshot[arrSnapshotID[i]];
					arrSnapshotName[i] = aSnapshot.Name.GetStringValue();
					if (aSnapshot.SnapshotType == SnapshotType.OnlineSnapshot ||
						aSnapshot.SnapshotType == SnapshotType.PreDefinedSnapshotForResults)
					{
						lstCmds.Add ("DELETE FROM Snapshots WHERE SnapshotID=" + nSnapshotID.ToString()) ; 
						lstCtrThreshes.Add (nSnapshotDeletedIndex) ; 
						if (aSnapshot.SnapshotType == SnapshotType.PreDefinedSnapshotForResults)
						{
							sRtn = theResultSetsGroup.GetResultSetIDByPreRunSnapshotID (nSnapshotID,out int nResultSetID) ;
							if (sRtn != "") { goto Fail; }
							if(nResultSetID!=0)
							{
								lstCmds.Add ("UPDATE ResultSets SET PreRunSnapshotID=0 WHERE ResultSetID=" + nResultSetID.ToString()) ; 
								lstCtrThreshes.Add (nResultSet_PreRunSnapshotIDIndex) ; 
							}
						}
						sRtn = m_TheConfigObj.DeleteSnapshotFile(arrSnapshotName[i]);
						if (sRtn != "")
						{
							goto Fail;
						}
						arrCmds = lstCmds.ToArray() ;
						arrCtrThreshes = lstCtrThreshes.ToArray() ;
						toSync = true;
						sRtn = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCtrThreshes);
						if (sRtn != "")
						{
							goto Fail;
						}
						sRtn = this.m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
						if(sRtn.Length > 0)
						{
							goto Fail;
						}
						sRtn = AppContentBase.SetInputChangedFlag();
						if (sRtn != "")
						{
							goto Fail;
						}
						sRtn = this.LogChange("Snapshots deleted.");
						if(sRtn.Length > 0)
						{
							goto Fail;
						}
					}
					else if (aSnapshot.SnapshotType == SnapshotType.PostRunSnapshot)
					{
						lstPostRunSnapshotName.Add(arrSnapshotName[i]);
					}
					else
					{
						sRtn = String.Format(AOLLocalization.Properties.Resources.UnknownSnapshotTypeEncountered, aSnapshot.SnapshotType.ToString());
						goto Fail;
					}
				}
			} 
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace;
			} 
			Fail: 
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
			}
			if (toSync)
			{
				sTemp = this.m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
				if(sTemp.Length > 0)
				{
					sRtn = sRtn + "\r\n" + sTemp;
				}
				sTemp = this.LogChange("Delete snapshots.");
				if(sTemp.Length > 0)
				{
					sRtn = sRtn + "\r\n" + sTemp;
				}
			}
			return sRtn ; 
		} // public string DeleteSnapshots 
		
		/// <summary>DeleteSequences</summary> 
		/// <param name="arrSeqID">An array of SeqIDs.</param> 
		/// <remarks>Delete rows from RunSequences by SeqID, remove unreferenceed SnapshotsID from 
		/// inreferencced tables RunSequences, ResultSets, Snapshots and ModelRunInput.<br></br>
		/// They sync 
		/// to project.dsn in AllClients folder, and
		/// update the appropriate config DB change timestamp, set the
		/// InputChanged flag and clear the data cache.
		/// </remarks> 
		/// <returns>""</returns>
        public string DeleteSequences(string[] arrSeqID)
        {
			string sRtn = "" ;
			string sTemp = "";
			string[] arrCmds  ;
			List<string> lstCmds ; 
			short[] arrCtrThreshes = new short[4] ;

			try 
			{
                arrCtrThreshes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Runsequence_Deleted");
                arrCtrThreshes[1] = AOLSystemHelper.GetCfgTimeStampIndex("ResultSet_Deleted");
                arrCtrThreshes[2] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshot_Deleted");
                arrCtrThreshes[3] = AOLSystemHelper.GetCfgTimeStampIndex("ModelRunInput_Deleted");
				
				lstCmds = new List<string>() ; 
				for (int i = 0 ; i < arrSeqID.Length ; i ++)
				{
					lstCmds.Add ("DELETE FROM RunSequences WHERE SeqID=" + Int32.Parse(arrSeqID[i]).ToString()) ; 
				}
				arrCmds = lstCmds.ToArray() ;
				sRtn = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCtrThreshes);
				if(sRtn != "")
				{
					goto Fail ; 
				}
				foreach(string sSeqID in arrSeqID)
				{
					sRtn = DeleteRunSequencesDetailViews(sSeqID);
					if(sRtn != "")
					{	
						goto Fail;
					}
				}
				sRtn = this.RemoveUnreferencedSnapshots () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = this.RemoveUnreferencedModelRunInputs () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}

				sRtn = this.m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
				if(sRtn.Length > 0)
				{
					goto Fail ; 
				}

				// PRIMS 182051: a job deleted due to changes in the cfg db has no further impact on the
				// registry, so the cfg registry may not be tagged as input changed. 
				sRtn = AppContentBase.SetInputChangedFlag();
				if (sRtn != "")
				{
					goto Fail;
				}

				sRtn = this.LogChange ("Delete RunSequences.") ; 
				if(sRtn.Length > 0)
				{
					goto Fail ; 
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace ; 
			}
			Fail : 
			sTemp = this.ClearModelRunInputCache () ; 
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
			}
			else if (sTemp != "")
			{
				sRtn = sTemp + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
				
			}
			return sRtn ; 
		} // public string DeleteSequences 
		
		/// <summary>Delete rows from DetailViews having SeqID equal
		/// to the input sSeqID.</summary> 
		public static string DeleteRunSequencesDetailViews(string sSeqID)
		{
			string sRtn = "" ; 
			try
			{
				if (m_dicResultsetsUView.ContainsKey(sSeqID))
				{
					m_dicResultsetsUView.Remove(sSeqID);
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace;
			}
			if (sRtn != "")
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
			}
			return sRtn ; 
		} // public static string DeleteRunSequencesDetailViews

		/// <summary>Delete rows from ResultSets by ResultSetsID, remove unreferenceed 
		/// SnapshotID from its referencing tables:ResultSets, Snapshots and ModelRunInput.
		/// They sync to project.dsn in AllClients folder, and
		/// update the appropriate config DB change timestamp</summary> 
		/// <param name="arrResultSetsID">An array of ResulSetsIDs.</param> 
		/// <returns>""</returns> 
        public string DeleteResultSets(string[] arrResultSetsID)
        {
			string sRtn = "" ;
			string sTemp = "";
			string[] arrCmds  ;
			List<string> lstCmds ; 
			short[] arrCtrThreshes = new short[3] ;
			try 
			{
                arrCtrThreshes[0] = AOLSystemHelper.GetCfgTimeStampIndex("ResultSet_Deleted");
                arrCtrThreshes[1] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshot_Deleted");
                arrCtrThreshes[2] = AOLSystemHelper.GetCfgTimeStampIndex("ModelRunInput_Deleted");

				lstCmds = new List<string>() ; 
				for (int i = 0 ; i < arrResultSetsID.Length ; i ++)
				{
					lstCmds.Add ("DELETE FROM ResultSets WHERE ResultSetID=" + Int32.Parse(arrResultSetsID[i]).ToString()) ; 
				}
				arrCmds = lstCmds.ToArray() ;
				sRtn = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCtrThreshes);
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = this.RemoveUnreferencedSnapshots () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = this.RemoveUnreferencedModelRunInputs () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = this.m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
				if(sRtn.Length > 0)
				{
					goto Fail ; 
				}
				// PRIMS 182051: a job deleted due to changes in the cfg db has no further impact on the
				// registry, so the cfg registry may not be tagged as input changed. 
				sRtn = AppContentBase.SetInputChangedFlag();
				if (sRtn != "")
				{
					goto Fail;
				}
				sRtn = this.LogChange ("Delete ResultSets.") ; 
				if(sRtn.Length > 0)
				{
					goto Fail ; 
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace ; 
			}
			Fail : 
			sTemp = this.ClearModelRunInputCache() ; 
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
			}
			else if (sTemp != "")
			{
				sRtn = sTemp + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
				
			}
			return sRtn ; 
		} // public string DeleteResultSets 
		
		/// <summary>GetResultSetsReferencedSnapshots</summary>
		/// <param name="arrResultSets">An array of ResultSetIDs.</param>
		/// <param name="arrSnapshotIDs">The output array of SnapshotIDs referenced.</param>
		/// <param name="arrSnapshotNames">the output array of SnapshotNames referenced.</param>
		/// <returns>"" for success, otherwise for errors.</returns> 
		public string GetResultSetsReferencedSnapshots(string[] arrResultSets, out string[] arrSnapshotIDs, out string[] arrSnapshotNames)
		{ 
			string sRtn = "" ; 
			string sSQL = String.Empty;
			arrSnapshotIDs = null ; 
			arrSnapshotNames = null;
			try
			{
				if(arrResultSets != null)
				{
					sSQL = "SELECT SnapshotID, Name FROM Snapshots WHERE ResultSetID IN (" + 
						String.Join(", ", Array.ConvertAll(arrResultSets, s => Int32.Parse(s).ToString())) + ")";
					DataTable dt;
					sRtn = this.TheConfigObj.GetCliRS(Pw, sSQL, out dt);
					if (sRtn.Length > 0)
					{
						goto Fail;
					}
					List<string> lstIDs = new List<string>();
					List<string> lstNames = new List<string>();
					foreach(DataRow dr in  dt.Rows)
					{
						lstIDs.Add(dr["SnapshotID"].ToString());
						lstNames.Add(dr["Name"].ToString());
					}
					arrSnapshotIDs = lstIDs.ToArray();
					arrSnapshotNames = lstNames.ToArray();
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace ; 
			}
			Fail :  
				if (sRtn.Length > 0)
				{
					sRtn = sRtn + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
						MethodBase.GetCurrentMethod().ToString();
				}
				return sRtn ;
		}
		
		/// <summary> 
		/// RemoveUnreferencedSnapshots: When ResultSets or RunSequences are deleted, 
		/// anassociated Snapshots with their SnapshotIDs may not be referenced. 
		/// 
		///   The method delete
		/// unreferenced SnapshotIDs from Snapshots, and their related files in the 
		/// Result\Bin folder, memory, project.dsn in the All client folder. 
		/// It calls 
		/// Dim SQL As String 
		/// SQL = "SELECT * FROM Snapshots Where SnapshotID Not in 
		/// (Select PreRunSnapshotID FROM ResultSets) AND SnapshotID Not in (Select PostRunSnapshotID FROM ResultSets)" 
		/// 
		/// then remove the rows from Snapshots, the related files on the files system
		/// on the nap server, in the\BelneLia\AOL\ClientApp folder, local data cache,
		/// then syncs project.dsn, gets the datatable in All client folder 
		/// matching SQL and make it current. It attempts to change the 
		/// config DB change timestamp."" means sucessess. 
		/// </summary>
		/// <returns>An error message on failure, otherwise "".</returns> 
		/// <remarks> 
		/// The proper way to delete a row from a table in the config DB cache is 
		/// to notify all the parsers then wait for all the parsers to drop all the 
		/// references to the data. AGAIN the expensive waiting, it requires 
		/// crosschecking every single cache area for the reference then remove it 
		/// from that reference! Given the inefficincy, it is assumed that the 
		/// caller has already taken care of all possible needed crosschecking
		/// when delete the row(s) in the first place.</remarks> 
		public string RemoveUnreferencedSnapshots ()
		{ 
			string sRtn = "" ; 
			SnapshotsGroup theSnapshotsGroup ; 
			Dictionary<int,string> m_arrUnreferencedSnapshotIDs ; 
			int DyingSnapshotType = 0 ; 
			
			String[] arrCmds ;
			short[] arrCtrThreshes = new short[1] ;
			
			String sSQL = String.Empty;
			try
			{ 
				// Syncing project.dsn before the snapshot removal operation. 
				sRtn = CompleteResultSetUpdate () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = CompleteSnapshotUpdate () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				m_arrUnreferencedSnapshotIDs = new Dictionary < int, string > (); 
				theSnapshotsGroup = this.TheProjInfo.theSnapshotsGroup ; 
				foreach ( Snapshot theSnapshot in theSnapshotsGroup.dicSnapshot.Values )
				{ 
					// Snapshots of the DyingSnapshotType are not candidates for removal.
					if (theSnapshot.SnapshotType != DyingSnapshotType) 
					{
						m_arrUnreferencedSnapshotIDs.Add(theSnapshot.SnapshotID, theSnapshot.Name.GetStringValue() ) ; 
					}
				}
				foreach ( ResultSet theResultSet in this.TheProjInfo.theResultSetsGroup.dicResultSet.Values )
				{
					if (m_arrUnreferencedSnapshotIDs.ContainsKey (theResultSet.PreRunSnapshotID))
					{ 
						m_arrUnreferencedSnapshotIDs.Remove (theResultSet.PreRunSnapshotID) ; 
					} 
					if (m_arrUnreferencedSnapshotIDs.ContainsKey (theResultSet.PostRunSnapshotID))
					{ 
						m_arrUnreferencedSnapshotIDs.Remove (theResultSet.PostRunSnapshotID) ; 
					} 
				}
				if (m_arrUnreferencedSnapshotIDs.Count == 0)
				{ 
					goto Fail ; // nothing left after filter applied
				}
                int nExpectedRecCount = theSnapshotsGroup.dicSnapshot.Values.Count - m_arrUnreferencedSnapshotIDs.Count;
                
                arrCtrThreshes[0] = AOLSystemHelper.GetCfgTimeStampIndex("Snapshot_Deleted");
                arrCmds = new string[1];
				foreach (int nSnapshotID in m_arrUnreferencedSnapshotIDs.Keys) 
				{ 
					sRtn = m_TheConfigObj.DeleteSnapshotFile(m_arrUnreferencedSnapshotIDs[nSnapshotID]);
					if (sRtn != "") 
					{
						goto Fail;
					}
					arrCmds[0] = "DELETE FROM Snapshots WHERE SnapshotID="+ nSnapshotID.ToString();
					sRtn = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCtrThreshes);
					if (sRtn != "")
					{
						goto Fail;
					}
				}
                sSQL = "SELECT COUNT(*) As MyCount FROM Snapshots";
                sRtn = TheConfigObj.ChangeAndConfirm(Pw, "", sSQL,  nExpectedRecCount);
                if (sRtn.Length > 0)
                {
                    goto Fail;
                }
                sRtn = m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = AppContentBase.SetInputChangedFlag();
				if (sRtn != "")
				{
					goto Fail;
				}
				sRtn = this.LogChange ("Delete snapshots.") ; 
			}
			catch (Exception e)
			{ 
				sRtn = e.Message + "\r\n" + e.StackTrace ;
			} // End Try
			Fail :  
				if (sRtn.Length > 0)
				{
					sRtn = sRtn + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
						MethodBase.GetCurrentMethod().ToString();
				}
				return sRtn ;
		} // public string RemoveUnreferencedSnapshots ()  
		
		/// <summary> 
		/// RemoveUnreferencedModelRunInputs: When ResultSets or RunSequences are deleted, an
		/// associated ModelRunInputs with their ModelRunIDs may not be referenced. 
		/// They should be removed from ModelRunInputs and their related files, and ResultSets table,
		/// project.dsn in the All Client folder and the cache in memory.
		/// 
		/// N.B.  When one thread of AOL deletes an ModelRunInput which another thread 
		/// still requests, 
		/// this.m_theRunSeq.makeCurrentResultSet(idx, newObj.m_nResultSetID); 
		/// is called, m_arrMRInputsCache is invalid because deleted! 
		///   The method delete
		/// unreferenced ModelRunInputID from ModelRunInputs, and their related files from hard
		/// driver in the AOL installation(web server)\Xmlbins folder, memory(data cache), project.dsn
		/// in the All client folder. 
		///   Theoretically, it  is calling 
		/// Dim SQL As String 
		/// SQL = "SELECT ID From ModelRunInputs Where ID Not in 
		/// (Select ModelRunInputID FROM ResultSets)". 
		///   It removes rows from 
		/// ModelRunInputs, deletes the related files on web server,
		/// and the files system on the Nap server, 
		/// the\BelneLia\AOL directory area, syncs project.dsn, gets the rows in ModelRunInputs 
		/// matching SQL and make them the current data row values. 
		///   Return "" means sucessess.
		/// </summary>
		/// <returns>An error message on failure, otherwise "".</returns> 
		/// <remark>Theoretically, most memeory references to ResultSetID have been 
		/// reset to 0 since it requires ReferenceID has to be 0 before resetting 
		/// to 0. The use 0 to check memory consistency NOT check bulldozed memory 
		/// space.
		/// </remark>
		public string RemoveUnreferencedModelRunInputs ()
		{ 
			string sRtn = "" ; 
			string sTemp = "";
			Dictionary<int,string> m_arrUnreferencedModelRunInputIDs ; 
			ModelRunInputsGroup theModelRunInputsGroup;
			ResultSetsGroup theResultSetsGroup;
			String[] arrCmds  ;
			short[] arrCtrThreshes = new short[1] ;
			try
			{  
				m_arrUnreferencedModelRunInputIDs = new Dictionary < int, string > () ; 
				sRtn = this.CompleteResultSetUpdate () ; 
				if (sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = CompleteModelRunInputUpdate () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				theModelRunInputsGroup = this.TheProjInfo.theModelRunInputsGroup;
				
				foreach ( ModelRunInput theModelRunInput in 
					theModelRunInputsGroup.dicModelRunInput.Values )
				{
					m_arrUnreferencedModelRunInputIDs.Add (theModelRunInput.ID,
						theModelRunInput.Name);
				}
				theResultSetsGroup = this.TheProjInfo.theResultSetsGroup;
				
				foreach ( ResultSet theResultSet in theResultSetsGroup.dicResultSet.Values)
				{
					if (m_arrUnreferencedModelRunInputIDs.ContainsKey(theResultSet.ModelRunInputID))
					{
						m_arrUnreferencedModelRunInputIDs.Remove(theResultSet.ModelRunInputID);
					}
				}
				if(m_arrUnreferencedModelRunInputIDs.Count == 0)
				{ 
					goto Fail ; 
				}				

				arrCtrThreshes[0] = AOLSystemHelper.GetCfgTimeStampIndex("ModelRunInput_Deleted");
				arrCmds = new string[1] ;
				foreach(int nModelRunInputID in m_arrUnreferencedModelRunInputIDs.Keys)
				{ 
					// Calling SetConfigDBChangeTimeStamp() in the DelRowsFromModelRunInputs 
					// rendered this.m_dicMRInputs be empty and it crashes AOL runs
					sRtn = m_TheConfigObj.DeleteModelRunInputFile(m_arrUnreferencedModelRunInputIDs[nModelRunInputID]);
					if (sRtn != "") 
					{
						goto Fail;
					}
					arrCmds[0] = "DELETE FROM ModelRunInputs WHERE ID=" + nModelRunInputID.ToString() ;
					sRtn = m_TheConfigObj.ExecuteCmdsWithTS(Pw, ref arrCmds, ref arrCtrThreshes);
					if (sRtn != "")
					{
						goto Fail;
					}
				}
				sRtn = m_TheConfigObj.SetConfigDBChangeTimeStamp () ; 
				if(sRtn != "")
				{
					goto Fail ; 
				}
				sRtn = AppContentBase.SetInputChangedFlag();
				if (sRtn != "")
				{
					goto Fail;
				}
				sRtn = LogChange ("Delete model run input.") ; 
			}
			catch (Exception e)
			{ 
				sRtn = e.Message + "\r\n" + e.StackTrace ;
			} // Catch
			Fail :
			sTemp = ClearModelRunInputCache () ; 
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
			}
			else if(sTemp != "")
			{
				sRtn = sTemp + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString();
			}
			return sRtn ;
		} // RemoveUnreferencedModelRunInputs 

        #region ClientConfigDBConsistencyCheck1...9
        /// <summary>ClientConfigDBConsistencyCheck</summary> 
        /// <param name="xAOLMessageBox">Specify the AOLMessageBox to use.</param>
        /// <param name="xCallBackAgent">Specify the callback to use.</param>
        /// <param name="arrSelected">Specify the checks to perform.</param>
        /// <param name="bDoFix">Specify if problem found should be fixed.</param>
        /// <param name="arrNumberOfInstancenFound">Recieves the number of instance
        /// found for each test ran.</param>
        /// <returns>"" for success, otherwise for errors.</returns> 
        /// <remarks>
        /// The ConfigDBConsistencyCheck of the base class does all the work.
        /// </remarks>
        public string ConfigDBConsistencyCheck(IAOLMessageBox xAOLMessageBox, ICallBackAgent xCallBackAgent,
				bool[] arrSelected, bool bDoFix, out int[] arrNumberOfInstancenFound) 
			{ 
			return base.ConfigDBConsistencyCheck(this.m_TheConfigObj.ProjectName, this.m_TheConfigObj, this.Pw,
				this.m_ClientFolder, xAOLMessageBox, xCallBackAgent, arrSelected, bDoFix, 
				out arrNumberOfInstancenFound) ; 
		}
        #endregion Run any of the ClientConfigDBConsistencyCheck1...9

        #region SaveTableViewsToDB , GetTableViews
        /// <summary>Save Tableviews to Database</summary> 
        /// <remarks>Save the table view configurations to the table "GridViews",
        /// one row per table view, holding its Name and Specifications.</remarks>
        public string SaveTableViewsToDB(Dictionary<string, string> tableViewConfigs)
        {
            string sRtn = "";
            string sTemp = "";
            string sSQL;
            int nCount = 0;
            string sCondition;
            bool bComplete;
            bool m_bCfgDataChanged = false;
            try
            {
                foreach(string name in tableViewConfigs.Keys)
                {
                    string sName = name.Replace("'", "''");
                    sSQL = "SELECT COUNT(*) As MyCount FROM GridViews WHERE Name = '" + sName + "'";
                    sRtn = this.m_TheConfigObj.CountRs(Pw, sSQL, out nCount);
                    if(sRtn.Length > 0)
                    {
                        goto Fail;
                    }
                    
                    if(nCount > 0)
                    {
                        if(string.IsNullOrEmpty(tableViewConfigs[name]))
                        {
                            sSQL = "SELECT COUNT(*) As MyCount FROM GridViews WHERE Name = '" 
                                + sName + "' and (Specifications is NULL or Specifications='')";
                        }
                        else
                        {
                            sSQL = "SELECT COUNT(*) As MyCount FROM GridViews WHERE Name = '" + sName 
                                + "' and Specifications = '" + tableViewConfigs[name].Replace("'", "''") + "'";
                        }
                        sRtn = this.m_TheConfigObj.CountRs(Pw, sSQL, out nCount);
                        if(sRtn.Length > 0)
                        {
                            goto Fail;
                        }
                        
                        // update.
                        if(nCount > 0)
                        {
                            continue;
                        }
                        //PRIMS 160386 "'" check
                        sSQL = "UPDATE GridViews SET Specifications = '" + tableViewConfigs[name].Replace("'", "''")
                            + "' WHERE Name = '" + sName + "'";
                    }
                    else
                    {
                        if(string.IsNullOrEmpty(tableViewConfigs[name]))
                        {
                            continue;
                        }
                        // insert.
                        //PRIMS 160386 "'" check
                        sSQL = "INSERT INTO GridViews (Name, Specifications)  VALUES ('" + sName
                            + "', '" + tableViewConfigs[name].Replace("'", "''") + "')";
                    }
                    sRtn = this.m_TheConfigObj.ExecuteNonQuery(this.Pw, sSQL);
                    if(sRtn.Length > 0)
                    {
                        sRtn = AOLLocalization.Properties.Resources.FailedToUpdateGridView + sRtn;
                        goto Fail;
                    }
                    m_bCfgDataChanged = true;
                    sCondition = "NAME='" + sName + "'";
                    sRtn = this.CheckCommitCompletion("GridViews", "NAME", sCondition, out bComplete);
                    if(sRtn.Length > 0)
                    {
                        sRtn = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheGridViewsUpdatedSuccessfully + sRtn;
                        goto Fail;
                    }
                    if(!bComplete)
                    {
                        sRtn = AOLLocalization.Properties.Resources.FailedToConfirmTheUpdateOfGridViews;
                        goto Fail;
                    }
                }
            }
            catch (Exception e)
            {
                sRtn = e.Message + "\r\n" + e.StackTrace ; 
            }
            Fail:
            try
            {
                if(m_bCfgDataChanged)
                {
                    sTemp = AppContentBase.SetInputChangedFlag();
                }
            }
            catch (Exception e)
            {
                sTemp = e.Message + "\r\n" + e.StackTrace ;
            }
            if(sTemp != "")
            {
                sRtn = sRtn + "\r\n" + sTemp;
            }
            if(sRtn.Length > 0)
            {
                sRtn = sRtn + "\r\nRoutine=" + 
                    MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    MethodBase.GetCurrentMethod().ToString(); 
            }
            return sRtn;
        }

        /// <summary> 
        /// GetTableViews: get all saved table views configurations from config db table "GridViews", it has 3 columns:
        /// "Pk, Name, Specifications".
        /// </summary> 
        /// <returns>"" for success, otherwise an error message.</returns> 
        /// <remarks>A row per config data of a single table view configuration.</remarks>
        public string GetTableViews(out Dictionary<string, string> tableViewConfigs)
        {
            string sRtn = "" ;
            string sSQL;
            DataTable dataTable = null;
            string name;
            string settings = "";
            tableViewConfigs = new Dictionary<string,string>();
            try
            {
                sSQL = "SELECT * FROM GridViews";
                sRtn = this.TheConfigObj.GetCliRS(Pw, sSQL, out dataTable);
                if(sRtn.Length > 0)
                {
                    goto Fail;
                }
                if(dataTable != null)
                {
                    foreach(DataRow record in dataTable.Rows)
                    {
                        name = (string)record["Name"];
                        if(record["Specifications"] != null)
                        {
                            settings = record["Specifications"].ToString();
                            if(!string.IsNullOrEmpty(settings))
                            {
                                tableViewConfigs[name] = settings;
                            }
                        }
                    }
                }
            } 
            catch (Exception e)
            {
                sRtn = e.Message + "\r\n" + e.StackTrace ; 
            }
            Fail : 
            if(dataTable != null)
            {
                dataTable.Clear();
                dataTable.Dispose();
                dataTable = null;
            }
            if(sRtn.Length > 0)
            {
                sRtn = sRtn + "\r\nRoutine=" + 
                    MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
                    MethodBase.GetCurrentMethod().ToString() ; 
            }
            return sRtn;
        } // public string GetTableViews
        #endregion 

        /// <summary>UpdateAFieldBySQLandKeyU</summary> 
		/// <param name="sSQL">sSQL</param> 
		/// <param name="sKeyU">sKeyU</param> 
		/// <returns>""</returns>
        public string UpdateAFieldBySQLandKeyU(string sSQL, string sKeyU)
        {
			string sRtn = "" ;

			short[] arrCtrThreshes =  new short[1] ;
			double[] arrCntNewValues = new double[1] ;
			try
			{
				arrCtrThreshes[0] = AOLSystemHelper.GetCfgTimeStampIndex(sKeyU) ; 
				arrCntNewValues[0] = AOLSystemHelper.GetCfgTimeStampByIndex(arrCtrThreshes[0]);
				sRtn = this.TheConfigObj.ExecuteCommand(Pw, sSQL, true, ref arrCtrThreshes, 
					ref arrCntNewValues) ; 
				AOLSystemHelper.SetCfgTimeStampByKeyU(sKeyU, -1) ; 
			}
			catch(Exception e)
			{ 
				sRtn = e.Message + "\r\n" + e.StackTrace ; 
			}

			if (sRtn != "")
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." + 
					MethodBase.GetCurrentMethod().ToString() ; 
			}
			return sRtn ; 
		} // public string UpdateAFieldBySQLandKeyU 
		#region EditABadDataSlice
		/// <summary>Edit Values for a row in the BADDATSLICES table.</summary>
		/// <param name="arrtFiedls">An array of fields to update.</param>
		/// <param name="arrValues">An array of values for each field.</param>
		/// <param name="iAutoID">The key to update the fields.</param>
		/// <returns>""</returns>
		public string EditABadDataSlice(string[] arrtFiedls, string[] arrValues, bool[] arrUserEntered, int iAutoID)
		{
			string sRtn = string.Empty;
			int iNumFields;
			string sSQL = string.Empty;
			short[] arrCtrThreshes = null;
			double[] arrCntNewValues = null;
			string[] arrOutput = null;
			string[] wClauseFields = null;
			string sField = string.Empty;
			AOLTableInfo anAOLTableInfo = null;
			AOLFieldInfo anAOLFieldInfo = null;
			List<string> lstUserEntered = new List<string>();

			string sWClause = "";
			try
			{
				if (iAutoID == 0)
				{ //211842 Prune saving "ghost" bad data. 
					goto Fail;
				}
				anAOLTableInfo = AOLSystemHelper.dicAOLTableInfo["BADDATASLICES"];
				if (anAOLTableInfo == null)
				{
					goto Fail;
				}

				iNumFields = arrtFiedls.Length;
				arrCtrThreshes = new short[iNumFields];
				arrCntNewValues = new double[iNumFields];
				arrOutput = new string[iNumFields];
				wClauseFields = new string[iNumFields];
				for (int i = 0; i < iNumFields; i++)
				{
					arrCtrThreshes[i] = AOLSystemHelper.GetCfgTimeStampIndex("BADDATASLICES_" + arrtFiedls[i]);
					sField = arrtFiedls[i].ToUpper();
					anAOLFieldInfo = anAOLTableInfo.dicAOLFieldInfo[sField];
					if (anAOLFieldInfo.DataTypeID >= 4 && anAOLFieldInfo.DataTypeID <= 6)
					{
						if (string.IsNullOrEmpty(arrValues[i]))
						{
							arrOutput[i] = arrtFiedls[i] + " = ''";
							wClauseFields[i] = arrtFiedls[i] + " IS NULL";
						}
						else
						{
							arrOutput[i] = arrtFiedls[i] + " = N'" + arrValues[i].Replace("'", "''") + "'";
							wClauseFields[i] = arrOutput[i];
						}
					}
					else
					{
						arrOutput[i] = arrtFiedls[i] + " = " + arrValues[i];
						wClauseFields[i] = arrOutput[i];
					}
					if (arrUserEntered != null && AOLSystemHelper.HasUserEnteredFlag("BADDATASLICES", arrtFiedls[i]))
					{
						lstUserEntered.Add(arrtFiedls[i] + "UserEntered = " + Convert.ToInt32(arrUserEntered[i]));
					}
				}
				if (lstUserEntered == null || lstUserEntered.Count == 0)
				{
					sSQL = "UPDATE BADDATASLICES SET " + string.Join(", ", arrOutput) +
						" WHERE AutoID = " + iAutoID;
				}
				else
				{
					sSQL = "UPDATE BADDATASLICES SET " + string.Join(", ", arrOutput) + ", "
						+ string.Join(", ", lstUserEntered.ToArray()) + " WHERE AutoID = " + iAutoID;
				}
				sRtn = m_TheConfigObj.ExecuteCommand(Pw, sSQL, true, ref arrCtrThreshes,
					ref arrCntNewValues);
				if (sRtn.Length > 0)
				{
					goto Fail;
				}
				sRtn = this.TheProjInfo.theBadDataSlicesGroup.EditBadDataSlice(iAutoID.ToString(), arrtFiedls, arrValues);
				if (sRtn != "")
				{
					goto Fail;
				}
				sWClause = "AutoID = " + iAutoID.ToString() + " AND " + string.Join(" AND ", wClauseFields);
				bool bIsComplete;
				sRtn = this.CheckCommitCompletion("BADDATASLICES", "Name", sWClause, out bIsComplete);
				if (sRtn != "")
				{
					goto Fail;
				}

				sRtn = this.m_TheConfigObj.SetConfigDBChangeTimeStamp();
				if (sRtn.Length > 0)
				{
					goto Fail;
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace;
			} // Catch
			Fail:
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
			}
			return sRtn;
		} // EditABadDataSlice
		#endregion BadDataSlices
		#region Pattern Match
		/// <summary>Edit Values for a row in the PATTERNMATCHS table.</summary>
		/// <param name="arrtFiedls">An array of fields to update.</param>
		/// <param name="arrValues">An array of values for each field.</param>
		/// <param name="iAutoID">The key to update the fields.</param>
		/// <returns>""</returns>
		public string EditPatternMatchs(string[] arrtFiedls, string[] arrValues, bool[] arrUserEntered, int iAutoID)
		{
			string sRtn = string.Empty;
			int iNumFields;
			string sSQL = string.Empty;
			short[] arrCtrThreshes = null;
			double[] arrCntNewValues = null;
			string[] arrOutput = null;
			string[] wClauseFields = null;
			string sField = string.Empty;
			AOLTableInfo anAOLTableInfo = null;
			AOLFieldInfo anAOLFieldInfo = null;
			List<string> lstUserEntered = new List<string>();
			try
			{
				if (iAutoID == 0)
				{ //211842 Prune saving "ghost" bad data. 
					goto Fail;
				}
				anAOLTableInfo = AOLSystemHelper.dicAOLTableInfo["PATTERNMATCHS"];
				if (anAOLTableInfo == null)
				{
					goto Fail;
				}

				iNumFields = arrtFiedls.Length;
				arrCtrThreshes = new short[iNumFields];
				arrCntNewValues = new double[iNumFields];
				arrOutput = new string[iNumFields];
				wClauseFields = new string[iNumFields];
				for (int i = 0; i < iNumFields; i++)
				{
					arrCtrThreshes[i] = AOLSystemHelper.GetCfgTimeStampIndex("PATTERNMATCHS_" + arrtFiedls[i]);
					sField = arrtFiedls[i].ToUpper();
					anAOLFieldInfo = anAOLTableInfo.dicAOLFieldInfo[sField];
					if (anAOLFieldInfo.DataTypeID >= 4 && anAOLFieldInfo.DataTypeID <= 6)
					{
						if (string.IsNullOrEmpty(arrValues[i]))
						{
							arrOutput[i] = arrtFiedls[i] + " = ''";
							wClauseFields[i] = arrtFiedls[i] + " IS NULL";
						}
						else
						{
							arrOutput[i] = arrtFiedls[i] + " = '" + arrValues[i].Replace("'", "''") + "'";
							wClauseFields[i] = arrOutput[i];
						}
					}
					else
					{
						arrOutput[i] = arrtFiedls[i] + " = " + arrValues[i];
						wClauseFields[i] = arrOutput[i];
					}
					if (arrUserEntered != null && AOLSystemHelper.HasUserEnteredFlag("PATTERNMATCHS", arrtFiedls[i]))
					{
						lstUserEntered.Add(arrtFiedls[i] + "UserEntered = " + Convert.ToInt32(arrUserEntered[i]));
					}
				}
				if (lstUserEntered == null || lstUserEntered.Count == 0)
				{
					sSQL = "UPDATE PATTERNMATCHS SET " + string.Join(", ", arrOutput) +
						" WHERE AutoID = " + iAutoID;
				}
				else
				{
					sSQL = "UPDATE PATTERNMATCHS SET " + string.Join(", ", arrOutput) + ", "
						+ string.Join(", ", lstUserEntered.ToArray()) + " WHERE AutoID = " + iAutoID;
				}
				sRtn = m_TheConfigObj.ExecuteCommand(Pw, sSQL, true, ref arrCtrThreshes,
					ref arrCntNewValues);
				if (sRtn.Length > 0)
				{
					goto Fail;
				}
				sRtn = this.m_TheConfigObj.SetConfigDBChangeTimeStamp();
				if (sRtn.Length > 0)
				{
					goto Fail;
				}
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace;
			} // Catch
			Fail:
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
			}
			return sRtn;
		}
		#endregion PatternMatch
		#region ReportAvgSSDTags
		/// <summary>Report the average and steady state output tags</summary>
		/// <param name="sTIDs">Namely arrAllTagIDs</param>
		/// <param name="sVIDs">Not used, can be removed late</param>
		/// <param name="sFormCaption">Form Caption</param>
		/// <param name="sFrameCaption">FrameCaption</param>
		/// <param name="sFileContent">Output file content</param>
		/// <param name="sStatusText">Output status text</param>
		/// <param name="sColWidth">Rec Col Widths delimited by tab</param>
		/// <param name="nFixedCol">Number of fixed width cols</param>
		/// <returns>""</returns>
		/// <remarks>
		/// get all of the average output tags and SS output tags and save the results to char array 
		/// "sFileContext", which can be used to print, save, and so on. 
		/// The expectation is that "sTIDs" should exist, 
		/// </remarks>
		public string ReportAvgSSDTags(string sTIDs, string sVIDs,
			out string sFormCaption, out string sFrameCaption,
			out string sFileContent, out string sStatusText,
			out string sColWidth, out short nFixedCol
			)
		{
			string sRtn = "";
			Dictionary<string, string> dicLinkedSourceTag = null;
			string[] arrAllTagIDs;
			List<string> lstFileContent = null; // Will output "sFileContext", an mega given array.
			string[] arrDummy = null; // the local tmp array to hold the contents discretely and then joined 
			// with a "\t".
			// multi-column Schema, proc. result-oriented 
			sFormCaption = AOLLocalization.Properties.Resources.AverageAndSteadyStateOutputTags;
			sFrameCaption = AOLLocalization.Properties.Resources.AverageAndSteadyStateOutputTags;
			sStatusText = "";
			sFileContent = "";


			sColWidth = "40" + "\t" + "160" + "\t" + "160" + "\t" + "160" + "\t" + "-85" + "\t" + "-15";
			nFixedCol = 2;
			try
			{
				sRtn = this.TheProjInfo.theVarGroup.GetAllSourceTags(out dicLinkedSourceTag);
				if (sRtn.Length > 0)
				{
					goto Fail;
				}
				if (dicLinkedSourceTag == null)
				{
					sRtn = string.Format(AOLLocalization.Properties.Resources.FailedToCreateNewCollection) + " dicLinkedSourceTag.";
					goto Fail;
				}
				lstFileContent = new List<string>();

				arrDummy = new string[6];
				arrDummy[0] = AOLLocalization.Properties.Resources.Number;
				arrDummy[1] = AOLLocalization.Properties.Resources.TagName;
				arrDummy[2] = AOLLocalization.Properties.Resources.AverageOutputTag;
				arrDummy[3] = AOLLocalization.Properties.Resources.SSDOutputTag;
				arrDummy[4] = AOLLocalization.Properties.Resources.AsSourceTagOf;
				arrDummy[5] = AOLLocalization.Properties.Resources.ModelName;
				lstFileContent.Add(string.Join("\t", arrDummy));

				if (sTIDs.Length > 0)
				{
					arrAllTagIDs = sTIDs.Split(AOLConstants.CharArraySemicolon);
					for (int i = 0; i < arrAllTagIDs.Length; i++)
					{
						Tag Tag = this.TheProjInfo.theTagGroup.dicTag[arrAllTagIDs[i]];
						Int32 nAvgTagID = Tag.AverageTag.GetIntValue();
						Int32 nAvgSSTagID = Tag.SSOutputTag.GetIntValue();
						if (nAvgTagID > 0 || nAvgSSTagID > 0)
						{
							arrDummy[0] = lstFileContent.Count.ToString();
							arrDummy[1] = Tag.TagName.GetStringValue();
							if (nAvgTagID > 0)
							{
								arrDummy[2] = this.TheProjInfo.theTagGroup.dicTag[nAvgTagID.ToString()].
									TagName.GetStringValue();
							}
							else
							{
								arrDummy[2] = "";
							}
							if (nAvgSSTagID > 0)
							{
								arrDummy[3] = this.TheProjInfo.theTagGroup.dicTag[nAvgSSTagID.ToString()].
									TagName.GetStringValue();
							}
							else
							{
								arrDummy[3] = "";
							}
							if (!dicLinkedSourceTag.ContainsKey(arrAllTagIDs[i]))
							{
								arrDummy[4] = "";
								arrDummy[5] = "";
							}
							else
							{
								arrDummy[4] = dicLinkedSourceTag[arrAllTagIDs[i]];
								string sVarID = arrDummy[4];
								Var aVar = this.TheProjInfo.theVarGroup.dicVar[sVarID];
								arrDummy[4] = aVar.Name.GetStringValue();
								Model aModel = this.TheProjInfo.theModelGroup.dicModel[aVar.MIDB.ToString()];
								arrDummy[5] = aModel.ModelName.GetStringValue();
							}
							lstFileContent.Add(string.Join("\t", arrDummy));
						}
					}
				}
				sFileContent = string.Join("\r\n", lstFileContent) ; 
				sStatusText = string.Format(AOLLocalization.Properties.Resources.OfRecords,
					(lstFileContent.Count - 1).ToString()) ; 
			}
			catch (Exception e)
			{
				sRtn = e.Message + "\r\n" + e.StackTrace;
			}
			Fail:
			ArrayUtils.NullAStringStringDictionary(ref dicLinkedSourceTag);
			ArrayUtils.NullAStringList(ref lstFileContent);
			if (sRtn.Length > 0)
			{
				sRtn = sRtn + "\r\nRoutine=" +
					MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
					MethodBase.GetCurrentMethod().ToString();
			}
			return sRtn;

		} // public string ReportAvgSSDTags
		#endregion ReportAvgSSDTags
		#endregion Public Interfaces		
	} // public class WinAppContent
} // namespace AlbeDex.WindowsClientAppContent
