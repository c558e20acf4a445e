/*
 * Runs one worker thread's share of a batch of mantel computations, covering every combination
 * drawn from twelve sets of matrices. The thread gets all of its inputs as one positional object
 * array and reads a 1-based range from two numeric controls. It walks the combinations in a fixed
 * nested order, so every thread gives each combination the same flat index. A combination in range
 * is run only if this thread claims it first in the shared used array and calced does not already
 * mark it. Each result becomes a 16-column list row and a tab-separated line appended to
 * resultfile. The threads share used (under a lock), calced, the progress counters (changed
 * atomically) and the result file.
 */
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
		/// Worker run on each thread. It walks every combination of X matrix, Y matrix and the
		/// ten covariate matrices, claims the combinations in the chosen range that no other thread
		/// has taken, runs mantel on each one, and writes one result row to the list and to
		/// resultfile.
		/// </summary>
		void processmantel(object par)
		{
			// The parameter array is positional. The caller must place each value at the index
			// read below, with the type cast here, or the cast throws before any work starts.
			// Indexes 0 to 48 are read, so the array needs at least 49 elements.
			object[] parm = (object[])par;
			int threadn = (int)parm[0];
			// Indexes 1 to 12 hold the twelve matrix sets. They are in the same order as the
			// nested loops below and as the pointer arguments to mantel, and each entry is a 2-D
			// double array or null.
			double[][,] matrixX = (double[][,])parm[1];
			double[][,] matrixY = (double[][,])parm[2];
			double[][,] matrixZe = (double[][,])parm[3];
			double[][,] matrixZp = (double[][,])parm[4];
			double[][,] matrixZg = (double[][,])parm[5];
			double[][,] matrixXe = (double[][,])parm[6];
			double[][,] matrixXp = (double[][,])parm[7];
			double[][,] matrixXg = (double[][,])parm[8];
			double[][,] matrixYe = (double[][,])parm[9];
			double[][,] matrixYp = (double[][,])parm[10];
			double[][,] matrixYg = (double[][,])parm[11];
			double[][,] matrixC = (double[][,])parm[12];
			// Indexes 13 to 24 hold a label prefix for each set, in the same order. In every
			// output label the prefix is followed by the 1-based index and the ID.
			string inx = (string)parm[13];
			string iny = (string)parm[14];
			string inze = (string)parm[15];
			string inzp = (string)parm[16];
			string inzg = (string)parm[17];
			string inxe = (string)parm[18];
			string inxp = (string)parm[19];
			string inxg = (string)parm[20];
			string inye = (string)parm[21];
			string inyp = (string)parm[22];
			string inyg = (string)parm[23];
			string inC = (string)parm[24];
			// Indexes 25 to 36 hold the ID arrays. For each set that is printed, the ID array must
			// be at least as long as the matrix array, because that set's loop index reads the ID
			// when a row is built.
			string[] namex = (string[])parm[25];
			string[] namey = (string[])parm[26];
			string[] nameze = (string[])parm[27];
			string[] namezp = (string[])parm[28];
			string[] namezg = (string[])parm[29];
			string[] namexe = (string[])parm[30];
			string[] namexp = (string[])parm[31];
			string[] namexg = (string[])parm[32];
			string[] nameye = (string[])parm[33];
			string[] nameyp = (string[])parm[34];
			string[] nameyg = (string[])parm[35];
			string[] nameC = (string[])parm[36];
			// These three values pass unchanged into mantel, and this method does not check them.
			int minperm = (int)parm[37];
			int maxperm = (int)parm[38];
			int permstep = (int)parm[39];
			int blockcount = (int)parm[40];
			int threadcount = (int)parm[41];
			bool iscontinue = (bool)parm[42];
			string resultfile = (string)parm[43];
			// used is indexed by n for every n from start to end, so it must have more than end
			// elements. It must be the one array shared by every thread of the run.
			bool[] used = (bool[])parm[44];
			double[][,] matrixA = (double[][,])parm[45];
			// Only the first A matrix is passed to mantel. matrixA must have at least one element,
			// though that element may be null.
			double[,] a = matrixA[0];
			string inA = (string)parm[46];
			string[] nameA = (string[])parm[47];
			// groups, like a, is only turned into a pointer, and null becomes IntPtr.Zero.
			int[] groups = (int[])parm[48];
			// The two controls hold a 1-based inclusive range of combinations. Decrementing both
			// makes them comparable with n, which counts from 0 at the range check. With the
			// controls set to 3 and 5, start is 2 and end is 4, so the third, fourth and fifth
			// combinations are the ones run.
			int start = (int)numericUpDown7.Value;
			int end = (int)numericUpDown8.Value;
			start--; end--;

			// n is the flat index of the current combination, and the innermost loop varies
			// fastest. With 2 X matrices, 3 Y matrices and every other array of length 1, n =
			// ix * 3 + iy, which runs 0..5.
			int n = 0;
			// paracount is the number of covariate arrays whose first entry is non-null, and it
			// only decides how many covariate columns are printed. Case k prints the first k sets
			// in the order Ze, Zp, Zg, and so on. The sets in use must therefore be
			// the leading ones in that order, or the wrong columns are labelled. Each array also
			// needs length at least 1, both for the [0] check here and for the loops to run at
			// all.
			int paracount = 0;
			// These checks only add to a count, so their order has no effect. Only entry [0] of
			// each array is tested: a set whose first entry is null is not counted, even if later
			// entries are not null.
			if (matrixC[0] != null)
				paracount++;
			if (matrixYg[0] != null)
				paracount++;
			if (matrixYp[0] != null)
				paracount++;
			if (matrixYe[0] != null)
				paracount++;
			if (matrixXg[0] != null)
				paracount++;
			if (matrixXp[0] != null)
				paracount++;
			if (matrixXe[0] != null)
				paracount++;
			if (matrixZg[0] != null)
				paracount++;
			if (matrixZp[0] != null)
				paracount++;
			if (matrixZe[0] != null)
				paracount++;

			// Every array is iterated even when its only entry is null. A null entry is passed to
			// mantel as IntPtr.Zero, so an unused covariate contributes exactly one pass of its
			// loop.
			for (int ix = 0; ix < matrixX.Length; ix++)
			{
				for (int iy = 0; iy < matrixY.Length; iy++)
				{
					// Each covariate loop multiplies the number of combinations by its array
					// length. With 2 X matrices, 3 Y matrices, 2 Ze matrices and every other array
					// of length 1, there are 12 combinations, and the full range needs 12 slots in
					// used.
					for (int ize = 0; ize < matrixZe.Length; ize++)
					{
						for (int izp = 0; izp < matrixZp.Length; izp++)
						{
							for (int izg = 0; izg < matrixZg.Length; izg++)
							{
								for (int ixe = 0; ixe < matrixXe.Length; ixe++)
								{
									for (int ixp = 0; ixp < matrixXp.Length; ixp++)
									{
										for (int ixg = 0; ixg < matrixXg.Length; ixg++)
										{
											for (int iye = 0; iye < matrixYe.Length; iye++)
											{
												for (int iyp = 0; iyp < matrixYp.Length; iyp++)
												{
													for (int iyg = 0; iyg < matrixYg.Length; iyg++)
													{
														// The body of this loop runs once per combination,
														// so n must advance on every path through it,
														// including each skip. Otherwise later combinations
														// would get shifted indexes, and the used and calced
														// slots would no longer match across threads.
														for (int ic = 0; ic < matrixC.Length; ic++)
														{
															// Combinations outside the range still advance n but
															// are never claimed, so all threads number them
															// alike. The loops do not stop once n passes end;
															// they keep turning only to skip.
															if (n < start || n > end)
															{
																n++;
																continue;
															}
															// All threads must be given the same used array,
															// because the lock on that array is what makes the
															// test and the set a single step. Whichever thread
															// sets used[n] first runs the combination, and
															// the others skip it.
															lock (used)
															{
																// The claim is made before the calced check. A
																// combination that is already finished is therefore
																// also marked used, and no other thread examines it
																// again.
																if (!used[n])
																	used[n] = true;
																else
																{
																	// A combination claimed by another thread is skipped
																	// without touching progress, because the claiming
																	// thread counts it.
																	n++;
																	continue;
																}
															}
															// calced marks finished combinations and is read at
															// index n before n is advanced. Such a combination
															// adds one to both startprogress and progress, but
															// no row or file line is produced for it.
															if (calced[n])
															{
																n++;
																Interlocked.Increment(ref startprogress);
																Interlocked.Increment(ref progress);
																continue;
															}

															// From here on n is the 1-based number of the
															// combination, and that is the value written in the
															// first column. The combination checked at flat
															// index 0 is printed as "1".
															n++;
															double r = -1, r2 = -1, p = -1;
															// trytimes counts the calls that threw, so it
															// reaches 10 only when all ten attempts failed.
															int trytimes = 0;
															// Each attempt that throws moves on to the next one,
															// and the first that returns leaves through break. A
															// success after three failures leaves trytimes at 3,
															// and the row is then written normally.
															for (int times = 0; times < 10; times++)
															{
																try
																{
																	// The argument order must match the native signature
																	// of mantel: the twelve data pointers, then the
																	// three outputs, the permutation counts, the row count of
																	// X, the A matrix and the group
																	// sizes. Any null array is passed as IntPtr.Zero.
																	mantel(matrixX[ix] == null ? IntPtr.Zero : At(matrixX[ix]) /*1*/,
																	 matrixY[iy] == null ? IntPtr.Zero : At(matrixY[iy]) /*2*/,
																	 matrixZe[ize] == null ? IntPtr.Zero : At(matrixZe[ize]) /*3*/,
																	 matrixZp[izp] == null ? IntPtr.Zero : At(matrixZp[izp]) /*4*/,
																	 matrixZg[izg] == null ? IntPtr.Zero : At(matrixZg[izg]) /*5*/,
																	 matrixXe[ixe] == null ? IntPtr.Zero : At(matrixXe[ixe]) /*6*/,
																	 matrixXp[ixp] == null ? IntPtr.Zero : At(matrixXp[ixp]) /*7*/,
																	 matrixXg[ixg] == null ? IntPtr.Zero : At(matrixXg[ixg]) /*8*/,
																	 matrixYe[iye] == null ? IntPtr.Zero : At(matrixYe[iye]) /*9*/,
																	 matrixYp[iyp] == null ? IntPtr.Zero : At(matrixYp[iyp]) /*10*/,
																	 matrixYg[iyg] == null ? IntPtr.Zero : At(matrixYg[iyg]) /*11*/,
																	 matrixC[ic] == null ? IntPtr.Zero : At(matrixC[ic]) /*12*/,
																	 out r,
																	 out p,
																	 out r2,
																	 minperm,
																	 maxperm,
																	 permstep,
																	 matrixX[ix].GetLength(0),
																	 a == null ? IntPtr.Zero : At(a),
																	 groups == null ? IntPtr.Zero : At(groups));
																}
																catch
																{
																	// A bare catch takes any exception thrown in the
																	// try. That includes one raised while the arguments
																	// are being built, for example by At or GetLength,
																	// not only one raised by mantel.
																	trytimes++;
																	continue;
																}
																// Reached only when the call returns without
																// throwing.
																break;
															}
															if (trytimes == 10)
															{
																// isbatch is a field. When it is not -2, the program
																// starts its own executable again with the argument
																// "Batch" and then calls ExitForRestart. When it is
																// -2, an error is shown and this thread returns. Its
																// claim in used stays set, so no other thread picks
																// the combination up, and progress is not
																// incremented for it.
																if (isbatch != -2)
																{
																	startcmd(Application.ExecutablePath, "Batch");
																	ExitForRestart();
																}
																else
																{
																	ShowWorkerError("Unknown Error, try to restart the software. ");
																	return;
																}
															}
															// paracount can only be 0 to 10, one per counted
															// array, so one of the cases below always replaces
															// this empty value.
															string line = "";
															// Both outputs always have 16 columns: number, three
															// results, X, Y and ten covariate columns. Columns
															// for covariates not in use are left empty, so
															// rows from different paracount values line up.
															switch (paracount)
															{
																case 10:
																	// File rows use fixed 10-decimal formatting, while
																	// list rows use decstr, so the two views can show
																	// different precision. Each label is the flag, the
																	// 1-based index, ":" and the ID; the second X
																	// matrix with ID "x" is written as inx followed
																	// by "2:x". A row with all ten covariates holds 16 fields
																	// separated by 15 tabs.
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t" + inxg + (ixg + 1) + ":" + namexg[ixg] + "\t" + inye + (iye + 1) + ":" + nameye[iye] + "\t" + inyp + (iyp + 1) + ":" + nameyp[iyp] + "\t" + inyg + (iyg + 1) + ":" + nameyg[iyg] + "\t" + inC + (ic + 1) + ":" + nameC[ic] + "\r\n";
																	string[] row10 = new string[16];
																	row10[0] = n.ToString();
																	// decstr is a format string field applied to the
																	// three numbers in the list view. Its value is not
																	// set in this method.
																	row10[1] = r.ToString(decstr);
																	row10[2] = p.ToString(decstr);
																	row10[3] = r2.ToString(decstr);
																	row10[4] = inx + (ix + 1) + ":" + namex[ix];
																	row10[5] = iny + (iy + 1) + ":" + namey[iy];
																	row10[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row10[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row10[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row10[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row10[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row10[11] = inxg + (ixg + 1) + ":" + namexg[ixg];
																	row10[12] = inye + (iye + 1) + ":" + nameye[iye];
																	row10[13] = inyp + (iyp + 1) + ":" + nameyp[iyp];
																	row10[14] = inyg + (iyg + 1) + ":" + nameyg[iyg];
																	row10[15] = inC + (ic + 1) + ":" + nameC[ic];
																	// AddResultRow receives a 16-element row in every case,
																	// matching the 16 list columns.
																	AddResultRow(new ListViewItem(row10));
																	break;
																// With nine covariates the C column is empty. In the
																// file it is the extra tab before the line break,
																// and in the list it is the empty last element.
																case 9:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t" + inxg + (ixg + 1) + ":" + namexg[ixg] + "\t" + inye + (iye + 1) + ":" + nameye[iye] + "\t" + inyp + (iyp + 1) + ":" + nameyp[iyp] + "\t" + inyg + (iyg + 1) + ":" + nameyg[iyg] + "\t\r\n";
																	string[] row9 = new string[16];
																	row9[0] = n.ToString();
																	row9[1] = r.ToString(decstr);
																	row9[2] = p.ToString(decstr);
																	row9[3] = r2.ToString(decstr);
																	row9[4] = inx + (ix + 1) + ":" + namex[ix];
																	row9[5] = iny + (iy + 1) + ":" + namey[iy];
																	row9[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row9[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row9[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row9[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row9[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row9[11] = inxg + (ixg + 1) + ":" + namexg[ixg];
																	row9[12] = inye + (iye + 1) + ":" + nameye[iye];
																	row9[13] = inyp + (iyp + 1) + ":" + nameyp[iyp];
																	row9[14] = inyg + (iyg + 1) + ":" + nameyg[iyg];
																	row9[15] = "";
																	AddResultRow(new ListViewItem(row9));
																	break;
																// With eight covariates the Yg and C columns are
																// empty: two trailing tabs in the file and two empty
																// elements in the list.
																case 8:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t" + inxg + (ixg + 1) + ":" + namexg[ixg] + "\t" + inye + (iye + 1) + ":" + nameye[iye] + "\t" + inyp + (iyp + 1) + ":" + nameyp[iyp] + "\t\t\r\n";
																	string[] row8 = new string[16];
																	row8[0] = n.ToString();
																	row8[1] = r.ToString(decstr);
																	row8[2] = p.ToString(decstr);
																	row8[3] = r2.ToString(decstr);
																	row8[4] = inx + (ix + 1) + ":" + namex[ix];
																	row8[5] = iny + (iy + 1) + ":" + namey[iy];
																	row8[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row8[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row8[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row8[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row8[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row8[11] = inxg + (ixg + 1) + ":" + namexg[ixg];
																	row8[12] = inye + (iye + 1) + ":" + nameye[iye];
																	row8[13] = inyp + (iyp + 1) + ":" + nameyp[iyp];
																	row8[14] = "";
																	row8[15] = "";
																	AddResultRow(new ListViewItem(row8));
																	break;
																case 7:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t" + inxg + (ixg + 1) + ":" + namexg[ixg] + "\t" + inye + (iye + 1) + ":" + nameye[iye] + "\t\t\t\r\n";
																	string[] row7 = new string[16];
																	row7[0] = n.ToString();
																	row7[1] = r.ToString(decstr);
																	row7[2] = p.ToString(decstr);
																	row7[3] = r2.ToString(decstr);
																	row7[4] = inx + (ix + 1) + ":" + namex[ix];
																	row7[5] = iny + (iy + 1) + ":" + namey[iy];
																	row7[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row7[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row7[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row7[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row7[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row7[11] = inxg + (ixg + 1) + ":" + namexg[ixg];
																	row7[12] = inye + (iye + 1) + ":" + nameye[iye];
																	row7[13] = "";
																	row7[14] = "";
																	row7[15] = "";
																	AddResultRow(new ListViewItem(row7));
																	break;
																// With six covariates the labels stop after Xg. The
																// four remaining columns become four trailing tabs
																// and four empty elements, still 15 tabs in all.
																case 6:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t" + inxg + (ixg + 1) + ":" + namexg[ixg] + "\t\t\t\t\r\n";
																	string[] row6 = new string[16];
																	row6[0] = n.ToString();
																	row6[1] = r.ToString(decstr);
																	row6[2] = p.ToString(decstr);
																	row6[3] = r2.ToString(decstr);
																	row6[4] = inx + (ix + 1) + ":" + namex[ix];
																	row6[5] = iny + (iy + 1) + ":" + namey[iy];
																	row6[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row6[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row6[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row6[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row6[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row6[11] = inxg + (ixg + 1) + ":" + namexg[ixg];
																	row6[12] = "";
																	row6[13] = "";
																	row6[14] = "";
																	row6[15] = "";
																	AddResultRow(new ListViewItem(row6));
																	break;
																case 5:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t" + inxp + (ixp + 1) + ":" + namexp[ixp] + "\t\t\t\t\t\r\n";
																	string[] row5 = new string[16];
																	row5[0] = n.ToString();
																	row5[1] = r.ToString(decstr);
																	row5[2] = p.ToString(decstr);
																	row5[3] = r2.ToString(decstr);
																	row5[4] = inx + (ix + 1) + ":" + namex[ix];
																	row5[5] = iny + (iy + 1) + ":" + namey[iy];
																	row5[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row5[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row5[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row5[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row5[10] = inxp + (ixp + 1) + ":" + namexp[ixp];
																	row5[11] = "";
																	row5[12] = "";
																	row5[13] = "";
																	row5[14] = "";
																	row5[15] = "";
																	AddResultRow(new ListViewItem(row5));
																	break;
																case 4:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t" + inxe + (ixe + 1) + ":" + namexe[ixe] + "\t\t\t\t\t\t\r\n";
																	string[] row4 = new string[16];
																	row4[0] = n.ToString();
																	row4[1] = r.ToString(decstr);
																	row4[2] = p.ToString(decstr);
																	row4[3] = r2.ToString(decstr);
																	row4[4] = inx + (ix + 1) + ":" + namex[ix];
																	row4[5] = iny + (iy + 1) + ":" + namey[iy];
																	row4[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row4[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row4[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row4[9] = inxe + (ixe + 1) + ":" + namexe[ixe];
																	row4[10] = "";
																	row4[11] = "";
																	row4[12] = "";
																	row4[13] = "";
																	row4[14] = "";
																	row4[15] = "";
																	AddResultRow(new ListViewItem(row4));
																	break;
																case 3:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t" + inzg + (izg + 1) + ":" + namezg[izg] + "\t\t\t\t\t\t\t\r\n";
																	string[] row3 = new string[16];
																	row3[0] = n.ToString();
																	row3[1] = r.ToString(decstr);
																	row3[2] = p.ToString(decstr);
																	row3[3] = r2.ToString(decstr);
																	row3[4] = inx + (ix + 1) + ":" + namex[ix];
																	row3[5] = iny + (iy + 1) + ":" + namey[iy];
																	row3[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row3[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row3[8] = inzg + (izg + 1) + ":" + namezg[izg];
																	row3[9] = "";
																	row3[10] = "";
																	row3[11] = "";
																	row3[12] = "";
																	row3[13] = "";
																	row3[14] = "";
																	row3[15] = "";
																	AddResultRow(new ListViewItem(row3));
																	break;
																case 2:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t" + inzp + (izp + 1) + ":" + namezp[izp] + "\t\t\t\t\t\t\t\t\r\n";
																	string[] row2 = new string[16];
																	row2[0] = n.ToString();
																	row2[1] = r.ToString(decstr);
																	row2[2] = p.ToString(decstr);
																	row2[3] = r2.ToString(decstr);
																	row2[4] = inx + (ix + 1) + ":" + namex[ix];
																	row2[5] = iny + (iy + 1) + ":" + namey[iy];
																	row2[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row2[7] = inzp + (izp + 1) + ":" + namezp[izp];
																	row2[8] = "";
																	row2[9] = "";
																	row2[10] = "";
																	row2[11] = "";
																	row2[12] = "";
																	row2[13] = "";
																	row2[14] = "";
																	row2[15] = "";
																	AddResultRow(new ListViewItem(row2));
																	break;
																// With one covariate only the Ze label is printed.
																// If the single set in use were any other set, its
																// values would go to mantel but its label would not
																// appear.
																case 1:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t" + inze + (ize + 1) + ":" + nameze[ize] + "\t\t\t\t\t\t\t\t\t\r\n";
																	string[] row1 = new string[16];
																	row1[0] = n.ToString();
																	row1[1] = r.ToString(decstr);
																	row1[2] = p.ToString(decstr);
																	row1[3] = r2.ToString(decstr);
																	row1[4] = inx + (ix + 1) + ":" + namex[ix];
																	row1[5] = iny + (iy + 1) + ":" + namey[iy];
																	row1[6] = inze + (ize + 1) + ":" + nameze[ize];
																	row1[7] = "";
																	row1[8] = "";
																	row1[9] = "";
																	row1[10] = "";
																	row1[11] = "";
																	row1[12] = "";
																	row1[13] = "";
																	row1[14] = "";
																	row1[15] = "";
																	AddResultRow(new ListViewItem(row1));
																	break;
																// With no covariates only X and Y are labelled. "n",
																// three results, X and Y take 5 tabs, and the 10
																// trailing tabs bring the line to 16 fields.
																case 0:
																	line = n.ToString() + "\t" + r.ToString("F10") + "\t" + p.ToString("F10") + "\t" + r2.ToString("F10") + "\t" + inx + (ix + 1) + ":" + namex[ix] + "\t" + iny + (iy + 1) + ":" + namey[iy] + "\t\t\t\t\t\t\t\t\t\t\r\n";
																	string[] row0 = new string[16];
																	row0[0] = n.ToString();
																	row0[1] = r.ToString(decstr);
																	row0[2] = p.ToString(decstr);
																	row0[3] = r2.ToString(decstr);
																	row0[4] = inx + (ix + 1) + ":" + namex[ix];
																	row0[5] = iny + (iy + 1) + ":" + namey[iy];
																	row0[6] = "";
																	row0[7] = "";
																	row0[8] = "";
																	row0[9] = "";
																	row0[10] = "";
																	row0[11] = "";
																	row0[12] = "";
																	row0[13] = "";
																	row0[14] = "";
																	row0[15] = "";
																	AddResultRow(new ListViewItem(row0));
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
																	// AppendAllText opens the file, appends the line as
																	// UTF-8 and closes it again, so no handle is kept
																	// between rows. It creates the file if it does not
																	// exist.
																	File.AppendAllText(resultfile, line, Encoding.UTF8);
																}
																catch
																{
																	// w == 9 is the last pass, so there is no sleep
																	// before giving up. The waiting adds up to nine
																	// sleeps of 10 ms, which is 90 ms, plus the time of
																	// the ten attempts.
																	if (w == 9) { ShowWorkerError("Results could not be written to '" + resultfile + "'."); return; }
																	Thread.Sleep(10);
																	continue;
																}
																// Reached after a successful append. It leaves the
																// retry loop so that each line is written exactly
																// once.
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
