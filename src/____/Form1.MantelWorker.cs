using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace 测绘截图
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Worker run on each thread. It walks every combination of L3 raster, L2 raster and the
		/// ten L0 parameter sets, claims the combinations in the chosen range that no other thread
		/// has taken, runs mantel on each one, and writes one result row to the list and to
		/// resultfile.
		/// </summary>
		void processmantel(object par)
		{
			// The positions in par are fixed by whoever builds the array, so every slot from 0 to
			// 48 must keep the type and order cast here. A mismatch throws InvalidCastException
			// when the thread starts.
			object[] parm = (object[])par;
			int threadn = (int)parm[0];
			double[][,] rasterL3 = (double[][,])parm[1];
			double[][,] rasterL2 = (double[][,])parm[2];
			double[][,] L0GenLat = (double[][,])parm[3];
			double[][,] L0GenLon = (double[][,])parm[4];
			double[][,] L0Heading = (double[][,])parm[5];
			double[][,] L0Pitch = (double[][,])parm[6];
			double[][,] L0Roll = (double[][,])parm[7];
			double[][,] L0Dir = (double[][,])parm[8];
			double[][,] L0Alt = (double[][,])parm[9];
			double[][,] L0Satdist = (double[][,])parm[10];
			double[][,] L0Attgenlon = (double[][,])parm[11];
			double[][,] L0Attgenlat = (double[][,])parm[12];
			string flagL3 = (string)parm[13];
			string flagL2 = (string)parm[14];
			string flagL1 = (string)parm[15];
			string datetimeflag = (string)parm[16];
			string geneflag = (string)parm[17];
			string azimuthflag = (string)parm[18];
			string incidentflag = (string)parm[19];
			string tiaojiaoflag = (string)parm[20];
			string tilt_forward_flag = (string)parm[21];
			string heightflag = (string)parm[22];
			string distanceflag = (string)parm[23];
			string ellipticflag = (string)parm[24];
			string[] rasterL3ID = (string[])parm[25];
			string[] rasterL2ID = (string[])parm[26];
			string[] GenLatID = (string[])parm[27];
			string[] GenLonID = (string[])parm[28];
			string[] HeadingID = (string[])parm[29];
			string[] PitchID = (string[])parm[30];
			string[] RollID = (string[])parm[31];
			string[] DirID = (string[])parm[32];
			string[] AltID = (string[])parm[33];
			string[] SatdistID = (string[])parm[34];
			string[] AttgenlonID = (string[])parm[35];
			string[] AttgenlatID = (string[])parm[36];
			int latitudebit = (int)parm[37];
			int longitudebit = (int)parm[38];
			int dtbit = (int)parm[39];
			int flagbit = (int)parm[40];
			int azimuthbit = (int)parm[41];
			bool usegpu = (bool)parm[42];
			string resultfile = (string)parm[43];
			bool[] calcing = (bool[])parm[44];
			double[][,] rasterDEM = (double[][,])parm[45];
			// Only the first DEM is passed to mantel. rasterDEM must have at least one element,
			// though that element may be null.
			double[,] threadrasterDEM = rasterDEM[0];
			string decformat = (string)parm[46];
			string[] bands = (string[])parm[47];
			int[] devices = (int[])parm[48];
			// The numeric boxes are 1-based and inclusive. With the boxes set to 2 and 4, start
			// becomes 1 and end becomes 3, so flat combinations 1, 2 and 3 are run.
			int start = (int)numericUpDown7.Value;
			int end = (int)numericUpDown8.Value;
			start--; end--;

			// n is the flat index of the current combination, and the innermost loop varies
			// fastest. With 2 L3 rasters, 3 L2 rasters and every other array of length 1, n =
			// irasterL3 * 3 + irasterL2, which runs 0..5.
			int n = 0;
			n = 0;
			// paracount is the number of L0 parameter arrays whose first entry is non-null, and it
			// only decides how many parameter columns are printed. Case k prints the first k sets
			// in the order GenLat, GenLon, Heading, and so on. The sets in use must therefore be
			// the leading ones in that order, or the wrong columns are labelled. Each array also
			// needs length at least 1, both for the [0] check here and for the loops to run at
			// all.
			int paracount = 0;
			if (L0Attgenlat[0] != null)
				paracount++;
			if (L0Attgenlon[0] != null)
				paracount++;
			if (L0Satdist[0] != null)
				paracount++;
			if (L0Alt[0] != null)
				paracount++;
			if (L0Dir[0] != null)
				paracount++;
			if (L0Roll[0] != null)
				paracount++;
			if (L0Pitch[0] != null)
				paracount++;
			if (L0Heading[0] != null)
				paracount++;
			if (L0GenLon[0] != null)
				paracount++;
			if (L0GenLat[0] != null)
				paracount++;

			// Every array is iterated even when its only entry is null. A null entry is passed to
			// mantel as IntPtr.Zero, so an unused parameter contributes exactly one pass of its
			// loop.
			for (int irasterL3 = 0; irasterL3 < rasterL3.Length; irasterL3++)
			{
				for (int irasterL2 = 0; irasterL2 < rasterL2.Length; irasterL2++)
				{
					for (int imantel1 = 0; imantel1 < L0GenLat.Length; imantel1++)
					{
						for (int imantel2 = 0; imantel2 < L0GenLon.Length; imantel2++)
						{
							for (int imantel3 = 0; imantel3 < L0Heading.Length; imantel3++)
							{
								for (int imantel4 = 0; imantel4 < L0Pitch.Length; imantel4++)
								{
									for (int imantel5 = 0; imantel5 < L0Roll.Length; imantel5++)
									{
										for (int imantel6 = 0; imantel6 < L0Dir.Length; imantel6++)
										{
											for (int imantel7 = 0; imantel7 < L0Alt.Length; imantel7++)
											{
												for (int imantel8 = 0; imantel8 < L0Satdist.Length; imantel8++)
												{
													for (int imantel9 = 0; imantel9 < L0Attgenlon.Length; imantel9++)
													{
														for (int imantel10 = 0; imantel10 < L0Attgenlat.Length; imantel10++)
														{
															// Combinations outside the range still advance n, so
															// the index stays identical across all threads. They
															// are not counted in progress.
															if (n < start || n > end)
															{
																n++;
																continue;
															}
															bool[] threadcalced;
															// All threads must be given the same calcing array,
															// because the lock on that array is what makes the
															// test and the set a single step. Whichever thread
															// sets calcing[n] first runs the combination, and
															// the others skip it.
															lock (threadcalced = calcing)
															{
																if (!calcing[n])
																	calcing[n] = true;
																else
																{
																	n++;
																	continue;
																}
															}
															// Combinations already marked in calced are not
															// rerun. They are counted in both startprogress and
															// progress so that progress still reaches the total.
															if (calced[n])
															{
																n++;
																Interlocked.Increment(ref startprogress);
																Interlocked.Increment(ref progress);
																continue;
															}

															// n is advanced before the run, so from here on n is
															// the 1-based number written in the first column.
															// Flat index 0 is printed as row 1.
															n++;
															// These are overwritten through out by mantel. They
															// keep -1 only if every attempt throws before the
															// call returns.
															double smallminlat = -1, smallmaxlat = -1, smallminlon = -1;
															int trytimes = 0;
															// Each exception thrown by mantel, or by building
															// its arguments, counts as one failed attempt. The
															// first call that returns normally ends the loop, so
															// trytimes reaches 10 only when all ten attempts
															// threw.
															for (int times = 0; times < 10; times++)
															{
																try
																{
																	// The argument order must match the native signature
																	// of mantel: the twelve data pointers, then the
																	// three outputs, the bit counts, the row count of
																	// the L3 raster, the DEM pointer and the device
																	// list. Any null array is passed as IntPtr.Zero.
																	mantel(rasterL3[irasterL3] == null ? IntPtr.Zero : At(rasterL3[irasterL3]) /*1*/,
																	 rasterL2[irasterL2] == null ? IntPtr.Zero : At(rasterL2[irasterL2]) /*2*/,
																	 L0GenLat[imantel1] == null ? IntPtr.Zero : At(L0GenLat[imantel1]) /*3*/,
																	 L0GenLon[imantel2] == null ? IntPtr.Zero : At(L0GenLon[imantel2]) /*4*/,
																	 L0Heading[imantel3] == null ? IntPtr.Zero : At(L0Heading[imantel3]) /*5*/,
																	 L0Pitch[imantel4] == null ? IntPtr.Zero : At(L0Pitch[imantel4]) /*6*/,
																	 L0Roll[imantel5] == null ? IntPtr.Zero : At(L0Roll[imantel5]) /*7*/,
																	 L0Dir[imantel6] == null ? IntPtr.Zero : At(L0Dir[imantel6]) /*8*/,
																	 L0Alt[imantel7] == null ? IntPtr.Zero : At(L0Alt[imantel7]) /*9*/,
																	 L0Satdist[imantel8] == null ? IntPtr.Zero : At(L0Satdist[imantel8]) /*10*/,
																	 L0Attgenlon[imantel9] == null ? IntPtr.Zero : At(L0Attgenlon[imantel9]) /*11*/,
																	 L0Attgenlat[imantel10] == null ? IntPtr.Zero : At(L0Attgenlat[imantel10]) /*12*/,
																	 out smallminlat,
																	 out smallminlon,
																	 out smallmaxlat,
																	 latitudebit,
																	 longitudebit,
																	 dtbit,
																	 rasterL3[irasterL3].GetLength(0),
																	 threadrasterDEM == null ? IntPtr.Zero : At(threadrasterDEM),
																	 devices == null ? IntPtr.Zero : At(devices));
																}
																catch
																{
																	trytimes++;
																	continue;
																}
																break;
															}
															// All ten attempts failed. When isbatch is not -2, a
															// new instance is started with the argument "Batch"
															// and this one is disposed. When isbatch is -2, the
															// user is told to restart and this thread stops with
															// no row written.
															if (trytimes == 10)
															{
																if (isbatch != -2)
																{
																	startcmd(Application.ExecutablePath, "Batch");
																	Dispose1();
																}
																else
																{
																	MessageBoxa1("Unknown Error, try to restart the software. ");
																	return;
																}
															}
															string s1 = "";
															// Both outputs always have 16 columns: number, three
															// results, L3, L2 and ten parameter columns. Columns
															// for parameter sets not in use are left empty, so
															// rows from different paracount values line up.
															switch (paracount)
															{
																case 10:
																	// File rows use fixed 10-decimal formatting, while
																	// list rows use decstr, so the two views can show
																	// different precision. Each label is the flag, the
																	// 1-based index, ":" and the ID; the second L3
																	// raster with ID "x" is written as flagL3 followed
																	// by "2:x". A row with all ten sets holds 16 fields
																	// separated by 15 tabs.
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t" + tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6] + "\t" + tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7] + "\t" + heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8] + "\t" + distanceflag + (imantel9 + 1) + ":" + AttgenlonID[imantel9] + "\t" + ellipticflag + (imantel10 + 1) + ":" + AttgenlatID[imantel10] + "\r\n";
																	string[] GPSPARAM10 = new string[16];
																	GPSPARAM10[0] = n.ToString();
																	GPSPARAM10[1] = smallminlat.ToString(decstr);
																	GPSPARAM10[2] = smallminlon.ToString(decstr);
																	GPSPARAM10[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM10[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM10[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM10[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM10[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM10[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM10[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM10[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM10[11] = tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6];
																	GPSPARAM10[12] = tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7];
																	GPSPARAM10[13] = heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8];
																	GPSPARAM10[14] = distanceflag + (imantel9 + 1) + ":" + AttgenlonID[imantel9];
																	GPSPARAM10[15] = ellipticflag + (imantel10 + 1) + ":" + AttgenlatID[imantel10];
																	// AddItem1 receives a 16-element row in every case,
																	// matching the 16 list columns.
																	AddItem1(new ListViewItem(GPSPARAM10));
																	break;
																case 9:
																	// The single trailing tab leaves the 16th field
																	// empty. Each smaller case adds one more tab, up to
																	// ten empty fields for case 0.
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t" + tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6] + "\t" + tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7] + "\t" + heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8] + "\t" + distanceflag + (imantel9 + 1) + ":" + AttgenlonID[imantel9] + "\t\r\n";
																	string[] GPSPARAM9 = new string[16];
																	GPSPARAM9[0] = n.ToString();
																	GPSPARAM9[1] = smallminlat.ToString(decstr);
																	GPSPARAM9[2] = smallminlon.ToString(decstr);
																	GPSPARAM9[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM9[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM9[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM9[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM9[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM9[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM9[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM9[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM9[11] = tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6];
																	GPSPARAM9[12] = tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7];
																	GPSPARAM9[13] = heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8];
																	GPSPARAM9[14] = distanceflag + (imantel9 + 1) + ":" + AttgenlonID[imantel9];
																	GPSPARAM9[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM9));
																	break;
																case 8:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t" + tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6] + "\t" + tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7] + "\t" + heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8] + "\t\t\r\n";
																	string[] GPSPARAM8 = new string[16];
																	GPSPARAM8[0] = n.ToString();
																	GPSPARAM8[1] = smallminlat.ToString(decstr);
																	GPSPARAM8[2] = smallminlon.ToString(decstr);
																	GPSPARAM8[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM8[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM8[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM8[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM8[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM8[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM8[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM8[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM8[11] = tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6];
																	GPSPARAM8[12] = tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7];
																	GPSPARAM8[13] = heightflag + (imantel8 + 1) + ":" + SatdistID[imantel8];
																	GPSPARAM8[14] = "";
																	GPSPARAM8[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM8));
																	break;
																case 7:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t" + tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6] + "\t" + tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7] + "\t\t\t\r\n";
																	string[] GPSPARAM7 = new string[16];
																	GPSPARAM7[0] = n.ToString();
																	GPSPARAM7[1] = smallminlat.ToString(decstr);
																	GPSPARAM7[2] = smallminlon.ToString(decstr);
																	GPSPARAM7[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM7[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM7[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM7[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM7[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM7[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM7[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM7[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM7[11] = tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6];
																	GPSPARAM7[12] = tilt_forward_flag + (imantel7 + 1) + ":" + AltID[imantel7];
																	GPSPARAM7[13] = "";
																	GPSPARAM7[14] = "";
																	GPSPARAM7[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM7));
																	break;
																case 6:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t" + tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6] + "\t\t\t\t\r\n";
																	string[] GPSPARAM6 = new string[16];
																	GPSPARAM6[0] = n.ToString();
																	GPSPARAM6[1] = smallminlat.ToString(decstr);
																	GPSPARAM6[2] = smallminlon.ToString(decstr);
																	GPSPARAM6[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM6[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM6[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM6[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM6[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM6[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM6[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM6[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM6[11] = tiaojiaoflag + (imantel6 + 1) + ":" + DirID[imantel6];
																	GPSPARAM6[12] = "";
																	GPSPARAM6[13] = "";
																	GPSPARAM6[14] = "";
																	GPSPARAM6[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM6));
																	break;
																case 5:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t" + incidentflag + (imantel5 + 1) + ":" + RollID[imantel5] + "\t\t\t\t\t\r\n";
																	string[] GPSPARAM5 = new string[16];
																	GPSPARAM5[0] = n.ToString();
																	GPSPARAM5[1] = smallminlat.ToString(decstr);
																	GPSPARAM5[2] = smallminlon.ToString(decstr);
																	GPSPARAM5[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM5[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM5[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM5[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM5[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM5[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM5[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM5[10] = incidentflag + (imantel5 + 1) + ":" + RollID[imantel5];
																	GPSPARAM5[11] = "";
																	GPSPARAM5[12] = "";
																	GPSPARAM5[13] = "";
																	GPSPARAM5[14] = "";
																	GPSPARAM5[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM5));
																	break;
																case 4:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t" + azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4] + "\t\t\t\t\t\t\r\n";
																	string[] GPSPARAM4 = new string[16];
																	GPSPARAM4[0] = n.ToString();
																	GPSPARAM4[1] = smallminlat.ToString(decstr);
																	GPSPARAM4[2] = smallminlon.ToString(decstr);
																	GPSPARAM4[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM4[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM4[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM4[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM4[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM4[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM4[9] = azimuthflag + (imantel4 + 1) + ":" + PitchID[imantel4];
																	GPSPARAM4[10] = "";
																	GPSPARAM4[11] = "";
																	GPSPARAM4[12] = "";
																	GPSPARAM4[13] = "";
																	GPSPARAM4[14] = "";
																	GPSPARAM4[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM4));
																	break;
																case 3:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t" + geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3] + "\t\t\t\t\t\t\t\r\n";
																	string[] GPSPARAM3 = new string[16];
																	GPSPARAM3[0] = n.ToString();
																	GPSPARAM3[1] = smallminlat.ToString(decstr);
																	GPSPARAM3[2] = smallminlon.ToString(decstr);
																	GPSPARAM3[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM3[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM3[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM3[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM3[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM3[8] = geneflag + (imantel3 + 1) + ":" + HeadingID[imantel3];
																	GPSPARAM3[9] = "";
																	GPSPARAM3[10] = "";
																	GPSPARAM3[11] = "";
																	GPSPARAM3[12] = "";
																	GPSPARAM3[13] = "";
																	GPSPARAM3[14] = "";
																	GPSPARAM3[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM3));
																	break;
																case 2:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t" + datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2] + "\t\t\t\t\t\t\t\t\r\n";
																	string[] GPSPARAM2 = new string[16];
																	GPSPARAM2[0] = n.ToString();
																	GPSPARAM2[1] = smallminlat.ToString(decstr);
																	GPSPARAM2[2] = smallminlon.ToString(decstr);
																	GPSPARAM2[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM2[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM2[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM2[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM2[7] = datetimeflag + (imantel2 + 1) + ":" + GenLonID[imantel2];
																	GPSPARAM2[8] = "";
																	GPSPARAM2[9] = "";
																	GPSPARAM2[10] = "";
																	GPSPARAM2[11] = "";
																	GPSPARAM2[12] = "";
																	GPSPARAM2[13] = "";
																	GPSPARAM2[14] = "";
																	GPSPARAM2[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM2));
																	break;
																case 1:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t" + flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1] + "\t\t\t\t\t\t\t\t\t\r\n";
																	string[] GPSPARAM1 = new string[16];
																	GPSPARAM1[0] = n.ToString();
																	GPSPARAM1[1] = smallminlat.ToString(decstr);
																	GPSPARAM1[2] = smallminlon.ToString(decstr);
																	GPSPARAM1[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM1[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM1[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM1[6] = flagL1 + (imantel1 + 1) + ":" + GenLatID[imantel1];
																	GPSPARAM1[7] = "";
																	GPSPARAM1[8] = "";
																	GPSPARAM1[9] = "";
																	GPSPARAM1[10] = "";
																	GPSPARAM1[11] = "";
																	GPSPARAM1[12] = "";
																	GPSPARAM1[13] = "";
																	GPSPARAM1[14] = "";
																	GPSPARAM1[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM1));
																	break;
																case 0:
																	s1 = n.ToString() + "\t" + smallminlat.ToString("F10") + "\t" + smallminlon.ToString("F10") + "\t" + smallmaxlat.ToString("F10") + "\t" + flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3] + "\t" + flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2] + "\t\t\t\t\t\t\t\t\t\t\r\n";
																	string[] GPSPARAM0 = new string[16];
																	GPSPARAM0[0] = n.ToString();
																	GPSPARAM0[1] = smallminlat.ToString(decstr);
																	GPSPARAM0[2] = smallminlon.ToString(decstr);
																	GPSPARAM0[3] = smallmaxlat.ToString(decstr);
																	GPSPARAM0[4] = flagL3 + (irasterL3 + 1) + ":" + rasterL3ID[irasterL3];
																	GPSPARAM0[5] = flagL2 + (irasterL2 + 1) + ":" + rasterL2ID[irasterL2];
																	GPSPARAM0[6] = "";
																	GPSPARAM0[7] = "";
																	GPSPARAM0[8] = "";
																	GPSPARAM0[9] = "";
																	GPSPARAM0[10] = "";
																	GPSPARAM0[11] = "";
																	GPSPARAM0[12] = "";
																	GPSPARAM0[13] = "";
																	GPSPARAM0[14] = "";
																	GPSPARAM0[15] = "";
																	AddItem1(new ListViewItem(GPSPARAM0));
																	break;
															}
															// Several threads append to the same file, so a
															// write can fail while another thread holds it. Each
															// failure waits 10 ms and tries again, up to ten
															// times. If all ten fail, the user is told and this
															// thread stops with the row in the list only, not
															// counted, so "Continue" runs it again.
															for (int w = 0; w < 10; w++)
															{
																try
																{
																	File.AppendAllText(resultfile, s1, Encoding.UTF8);
																}
																catch
																{
																	if (w == 9) { MessageBoxa1("Results could not be written to '" + resultfile + "'."); return; }
																	Thread.Sleep(10);
																	continue;
																}
																break;
															}
															// Counted only for combinations this thread ran and
															// wrote. Threads count at once, so the increment is
															// atomic.
															Interlocked.Increment(ref progress);

														}

													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

	}
}
