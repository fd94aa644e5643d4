using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GravityAndMagneticsModeling.Blakely;
using Geosoft.GravityAndMagneticsModeling.Utility;
using Spatial.Geometry;
using CVV = GeoEngine.Core.GXNet.CVV;
using GridExpandAndFill = Geosoft.GravityAndMagneticsModeling.Utility.GridExpandAndFill;

namespace GMS3DTaylor
{
    /// <summary>
    /// Holds the domain settings for the property-driven path and the two grid-info objects it
    /// disposes; the calculations themselves are mostly static and take their settings as
    /// arguments.
    /// </summary>
    public class PaperII
    {
        #region public Properities
        /// <summary>
        /// Grid-info objects released by Dispose when they are not null.
        /// </summary>
        public GSGridInfo geoRef { get; set; }
        public GSGridInfo geoRefSquare { get; set; }
        /// <summary>
        /// Expansion and fill settings used by the instance exterior step to pad the topography
        /// before the FFT; its percent expansion is also printed there.
        /// </summary>
        public GridExpandAndFill SurfaceExpFill{ get; set; }
        /// <summary>
        /// Column 0 holds the argument x, rising by 0.1 from 0 to 2 and then by 0.5 up to 32, 81
        /// rows in all; columns 1 to 10 hold one kernel value per series index n at each x. Row 0
        /// is read directly as the zero-argument value of each column. iCalculateIterationsAndTN
        /// derives its cap of 10 terms from the column count, while dCalculateGTilde hard-codes n ≤
        /// 10 and x ≤ 32, so the table and both limits have to change together.
        /// </summary>
        private static double[,] daaGtilde =
            { {0,	1,	0.33333,	0.2,	0.14286,	0.11111,	0.090909,	0.076923,	0.066667,	0.058824,	0.052632},
              {0.1,	0.9025,	0.33094,	0.19917,	0.14236,	0.11075,	0.090632,	0.076696,	0.066475,	0.058657,	0.052485},
              {0.2,	0.80999,	0.3242,	0.19669,	0.14087,	0.10969,	0.089802,	0.076017,	0.0659,	0.058159,	0.052045},
              {0.3,	0.72246,	0.31371,	0.19262,	0.1384,	0.10792,	0.088427,	0.074892,	0.064947,	0.057333,	0.051316},
              {0.4,	0.63987,	0.30005,	0.18702,	0.13499,	0.10548,	0.086521,	0.073331,	0.063626,	0.056187,	0.050305},
              {0.5,	0.56218,	0.28375,	0.18001,	0.13068,	0.10238,	0.084103,	0.071349,	0.061947,	0.054731,	0.04902},
              {0.6,	0.48933,	0.26532,	0.1717,	0.12551,	0.098652,	0.081194,	0.068963,	0.059925,	0.052977,	0.047471},
              {0.7,	0.42126,	0.24521,	0.16222,	0.11956,	0.094345,	0.077824,	0.066196,	0.057579,	0.050941,	0.045672},
              {0.8,	0.35789,	0.22386,	0.15172,	0.11289,	0.089497,	0.074023,	0.063073,	0.054928,	0.048639,	0.043638},
              {0.9,	0.29913,	0.20166,	0.14036,	0.10558,	0.084158,	0.069828,	0.059621,	0.051996,	0.046091,	0.041386},
              {1,	0.24488,	0.17896,	0.12828,	0.097715,	0.078383,	0.065279,	0.055871,	0.048809,	0.04332,	0.038935},
              {1.1,	0.19503,	0.1561,	0.11565,	0.089376,	0.072228,	0.060417,	0.051858,	0.045394,	0.040348,	0.036305},
              {1.2,	0.14946,	0.13336,	0.10263,	0.080657,	0.065754,	0.055288,	0.047616,	0.04178,	0.037201,	0.033518},
              {1.3,	0.10804,	0.11101,	0.089368,	0.071652,	0.059025,	0.049939,	0.043184,	0.037999,	0.033905,	0.030598},
              {1.4,	0.070631,	0.089267,	0.076023,	0.062454,	0.052106,	0.044418,	0.0386,	0.034082,	0.030488,	0.027567},
              {1.5,	0.037097,	0.068346,	0.062738,	0.053158,	0.045061,	0.038775,	0.033903,	0.030063,	0.026978,	0.024452},
              {1.6,	0.007282,	0.048415,	0.049649,	0.043855,	0.037957,	0.033061,	0.029135,	0.025976,	0.023403,	0.021277},
              {1.7,	-0.018972,	0.02962,	0.036885,	0.034635,	0.030859,	0.027326,	0.024335,	0.021854,	0.019794,	0.018067},
              {1.8,	-0.041827,	0.012083,	0.024562,	0.025584,	0.02383,	0.021619,	0.019545,	0.017732,	0.016178,	0.014849},
              {1.9,	-0.061452,	-0.0041002,	0.012788,	0.016783,	0.016933,	0.015989,	0.014803,	0.013643,	0.012586,	0.011648},
              {2,	-0.078019,	-0.018856,	0.0016572,	0.0083093,	0.010226,	0.010483,	0.010149,	0.0096186,	0.0090451,	0.0084876},
              {2.5,	-0.12117,	-0.070066,	-0.04187,	-0.026933,	-0.01864,	-0.013706,	-0.010568,	-0.0084553,	-0.0069634,	-0.0058684},
              {3,	-0.11453,	-0.085177,	-0.062034,	-0.046515,	-0.036284,	-0.029349,	-0.02446,	-0.020879,	-0.018167,	-0.016052},
              {3.5,	-0.079379,	-0.07209,	-0.059934,	-0.049133,	-0.040742,	-0.034406,	-0.029592,	-0.025868,	-0.022928,	-0.020561},
              {4,	-0.03404,	-0.042515,	-0.041653,	-0.037743,	-0.033411,	-0.029503,	-0.026194,	-0.02344,	-0.02115,	-0.019233},
              {4.5,	0.0076109,	-0.0084418,	-0.01568,	-0.018092,	-0.018256,	-0.017492,	-0.016409,	-0.015272,	-0.014188,	-0.013195},
              {5,	0.036859,	0.020405,	0.0095917,	0.0031617,	-0.00048789,	-0.002508,	-0.0035986,	-0.0041604,	-0.0044195,	-0.004504},
              {5.5,	0.050096,	0.037997,	0.027771,	0.020202,	0.014879,	0.011178,	0.0085846,	0.0067359,	0.0053903,	0.0043901},
              {6,	0.048076,	0.042368,	0.035523,	0.029302,	0.02421,	0.020212,	0.017106,	0.014684,	0.012777,	0.011253},
              {6.5,	0.034662,	0.035088,	0.032719,	0.029352,	0.025935,	0.022854,	0.020211,	0.017989,	0.01613,	0.014571},
              {7,	0.015341,	0.020144,	0.021845,	0.021693,	0.020624,	0.019199,	0.01771,	0.016294,	0.015002,	0.013848},
              {7.5,	-0.0042379,	0.00256,	0.0069334,	0.009388,	0.010551,	0.010925,	0.010849,	0.010535,	0.010107,	0.0096332},
              {8,	-0.019465,	-0.012929,	-0.0076556,	-0.0037873,	-0.0011092,	0.00067815,	0.00184,	0.0025774,	0.0030312,	0.0032972},
              {8.5,	-0.027539,	-0.02289,	-0.018322,	-0.014372,	-0.011182,	-0.0086968,	-0.0067928,	-0.0053408,	-0.0042308,	-0.0033768},
              {9,	-0.027742,	-0.025748,	-0.022956,	-0.020015,	-0.017279,	-0.014891,	-0.012875,	-0.0112,	-0.0098142,	-0.0086681},
              {9.5,	-0.021243,	-0.021843,	-0.021214,	-0.019897,	-0.018292,	-0.016647,	-0.015093,	-0.013684,	-0.012435,	-0.011342},
              {10,	-0.01055,	-0.013057,	-0.014347,	-0.014726,	-0.014513,	-0.013957,	-0.013232,	-0.012447,	-0.011664,	-0.010917},
              {10.5,	0.0012465,	-0.002161,	-0.0046828,	-0.0063741,	-0.0073971,	-0.0079312,	-0.0081307,	-0.0081128,	-0.0079607,	-0.0077305},
              {11,	0.011236,	0.0079508,	0.0050655,	0.0027222,	0.0009203,	-0.00041167,	-0.001367,	-0.0020347,	-0.0024893,	-0.0027889},
              {11.5,	0.017308,	0.01494,	0.012493,	0.010216,	0.0082279,	0.0065622,	0.0052012,	0.0041053,	0.0032295,	0.0025314},
              {12,	0.018521,	0.017492,	0.016036,	0.014408,	0.012787,	0.011277,	0.0099254,	0.0087442,	0.0077264,	0.0068556},
              {12.5,	0.015166,	0.0155,	0.015244,	0.01459,	0.013713,	0.012741,	0.011759,	0.01082,	0.0099481,	0.009155},
              {13,	0.008553,	0.0099395,	0.01076,	0.011107,	0.011103,	0.010859,	0.010467,	0.0099957,	0.00949,	0.0089804},
              {13.5,	0.0005958,	0.0025242,	0.0040499,	0.0051667,	0.005921,	0.0063811,	0.0066168,	0.00669,	0.0066502,	0.006535},
              {14,	-0.006689,	-0.0047759,	-0.0030322,	-0.0015391,	-0.00032004,	0.00063871,	0.0013699,	0.0019127,	0.0023049,	0.00258},
              {14.5,	-0.011653,	-0.01022,	-0.0087265,	-0.0072889,	-0.0059793,	-0.0048312,	-0.0038513,	-0.0030303,	-0.0023507,	-0.0017926},
              {15,	-0.013356,	-0.012681,	-0.011775,	-0.010751,	-0.0096995,	-0.008683,	-0.0077384,	-0.0068835,	-0.0061232,	-0.0054546},
              {15.5,	-0.011708,	-0.011847,	-0.011672,	-0.011268,	-0.010714,	-0.010078,	-0.0094119,	-0.0087513,	-0.0081184,	-0.0075256},
              {16,	-0.0074106,	-0.0082145,	-0.0087179,	-0.0089566,	-0.0089823,	-0.0088494,	-0.008607,	-0.0082953,	-0.0079448,	-0.0075778},
              {16.5,	-0.0017187,	-0.0029019,	-0.0038698,	-0.0046122,	-0.0051438,	-0.0054932,	-0.0056941,	-0.0057794,	-0.0057782,	-0.0057147},
              {17,	0.0038988,	0.0026734,	0.0015394,	0.00054075,	-0.00030371,	-0.00099388,	-0.0015415,	-0.0019643,	-0.0022819,	-0.0025135},
              {17.5,	0.008118,	0.0071526,	0.0061529,	0.0051786,	0.0042706,	0.0034526,	0.0027341,	0.002115,	0.0015891,	0.0011471},
              {18,	0.010055,	0.0095502,	0.0089147,	0.0082055,	0.0074709,	0.0067474,	0.0060599,	0.005423,	0.0048437,	0.0043236},
              {18.5,	0.009435,	0.0094554,	0.009297,	0.0089998,	0.0086054,	0.0081515,	0.0076687,	0.0071803,	0.0067026,	0.0062462},
              {19,	0.0066052,	0.0070827,	0.0073847,	0.0075277,	0.007537,	0.0074412,	0.0072677,	0.0070406,	0.0067798,	0.0065008},
              {19.5,	0.0024066,	0.003172,	0.003808,	0.0043077,	0.0046765,	0.0049278,	0.0050792,	0.005149,	0.0051547,	0.0051115},
              {20,	-0.0020614,	-0.0012258,	-0.00044878,	0.0002454,	0.00084444,	0.0013457,	0.0017536,	0.0020767,	0.0023255,	0.0025113},
              {20.5,	-0.0057174,	-0.0050209,	-0.0043083,	-0.003612,	-0.0029558,	-0.0023551,	-0.0018178,	-0.0013459,	-0.00093755,	-0.00058829},
              {21,	-0.0077499,	-0.0073448,	-0.0068638,	-0.0063378,	-0.0057943,	-0.0052552,	-0.0047365,	-0.004249,	-0.0037988,	-0.0033885},
              {21.5,	-0.007788,	-0.0077402,	-0.007584,	-0.0073412,	-0.0070351,	-0.0066877,	-0.0063177,	-0.0059404,	-0.0055671,	-0.0052059},
              {22,	-0.005958,	-0.0062413,	-0.0064145,	-0.0064867,	-0.0064718,	-0.0063861,	-0.0062457,	-0.0060656,	-0.0058589,	-0.005636},
              {22.5,	-0.0028199,	-0.0033317,	-0.0037589,	-0.0040976,	-0.0043505,	-0.0045245,	-0.0046297,	-0.0046768,	-0.0046766,	-0.0046391},
              {23,	0.00079378,	0.00019979,	-0.00035228,	-0.00084867,	-0.0012817,	-0.0016492,	-0.0019527,	-0.0021968,	-0.0023875,	-0.0025316},
              {23.5,	0.0039914,	0.0034662,	0.0029357,	0.0024185,	0.001929,	0.001477,	0.001068,	0.00070439,	0.00038567,	0.00010973},
              {24,	0.0060363,	0.0056994,	0.0053173,	0.0049084,	0.0044889,	0.0040725,	0.0036696,	0.0032878,	0.0029316,	0.0026037},
              {24.5,	0.006511,	0.0064251,	0.0062705,	0.0060604,	0.0058087,	0.0055288,	0.0052329,	0.0049307,	0.0046303,	0.0043376},
              {25,	0.0053961,	0.0055582,	0.0056477,	0.0056701,	0.005634,	0.0055492,	0.0054259,	0.0052737,	0.0051012,	0.0049157},
              {25.5,	0.0030509,	0.0033992,	0.0036889,	0.003918,	0.0040881,	0.0042036,	0.0042703,	0.0042951,	0.0042851,	0.0042467},
              {26,	0.00010643,	0.00054031,	0.00094218,	0.001304,	0.0016211,	0.001892,	0.0021174,	0.0022999,	0.0024432,	0.0025517},
              {26.5,	-0.0026999,	-0.0022922,	-0.0018854,	-0.0014907,	-0.0011169,	-0.00077034,	-0.00045478,	-0.00017203,	7.7808e-05,	0.00029584},
              {27,	-0.0047048,	-0.004419,	-0.0041063,	-0.003778,	-0.0034442,	-0.0031139,	-0.0027937,	-0.002489,	-0.0022031,	-0.001938},
              {27.5,	-0.0054725,	-0.0053666,	-0.0052158,	-0.0050286,	-0.004814,	-0.0045805,	-0.0043361,	-0.0040873,	-0.0038399,	-0.0035979},
              {28,	-0.0048854,	-0.0049696,	-0.0050037,	-0.004992,	-0.0049399,	-0.0048538,	-0.0047404,	-0.004606,	-0.0044567,	-0.0042975},
              {28.5,	-0.0031552,	-0.0033933,	-0.003589,	-0.0037416,	-0.0038522,	-0.0039237,	-0.0039601,	-0.0039658,	-0.0039455,	-0.0039039},
              {29,	-0.00075499,	-0.0010773,	-0.0013741,	-0.0016408,	-0.0018745,	-0.0020743,	-0.0022407,	-0.0023753,	-0.0024806,	-0.0025596},
              {29.5,	0.0017065,	0.0013842,	0.0010661,	0.00075916,	0.00046904,	0.00019977,	-4.6099e-05,	-0.00026726,	-0.00046354,	-0.00063557},
              {30,	0.0036366,	0.0033916,	0.0031308,	0.0028616,	0.0025904,	0.0023232,	0.0020644,	0.0018178,	0.0015857,	0.0013696},
              {30.5,	0.0045988,	0.0044839,	0.0043392,	0.0041703,	0.0039833,	0.0037839,	0.0035773,	0.0033684,	0.0031609,	0.0029578},
              {31,	0.0044094,	0.004442,	0.0044395,	0.0044047,	0.0043416,	0.0042544,	0.0041477,	0.0040261,	0.0038935,	0.0037536},
              {31.5,	0.0031683,	0.0033296,	0.0034592,	0.0035572,	0.0036245,	0.0036633,	0.0036762,	0.0036664,	0.0036371,	0.0035917},
              {32,	0.0012226,	0.001464,	0.0016848,	0.001882,	0.0020541,	0.0022006,	0.0023219,	0.0024192,	0.0024943,	0.002549}
              };

        /// <summary>
        /// Half-width in cells of the annular stencil. SetDomainParameters clamps it to 2..7, the
        /// sizes daLoadWeightValues has tables for, and daaCalculateAnnular zeroes that many border
        /// rows and columns.
        /// </summary>
        public int iAnnularSize { get; set; }
        /// <summary>
        /// Stop threshold for the series length in iCalculateIterationsAndTN; a smaller value runs
        /// more terms, up to the 10 tabulated columns.
        /// </summary>
        public double dAccuracy { get; set; }
        /// <summary>
        /// Radius in ground units. SetDomainParameters overwrites it with iAnnularSize × dCellSize,
        /// so a value set directly is replaced on the next calculation.
        /// </summary>
        public double dA { get; set; }
        /// <summary>
        /// Grid spacing in ground units; every stencil and wavenumber calculation here treats it as
        /// the same in both directions.
        /// </summary>
        public double dCellSize { get; set; }
        /// <summary>
        /// dSigSq is written by daaCalculateTC with the steepness estimate and read only for a
        /// trace line in daaCalculateInterior; being static it is shared by all instances.
        /// </summary>
        public static double dSigSq, dTlda1, dTlda2;
        #endregion

        /// <summary>
        /// Set after the first Dispose so later calls do nothing.
        /// </summary>
        bool disposed;

        #region Constructors
        /// <summary>
        /// The defaults give dA = 2 × 100 = 200, the same value SetDomainParameters would derive
        /// from iAnnularSize 2 and dCellSize 100.
        /// </summary>
        public PaperII()
        {
            geoRef = null;
            geoRefSquare = null;
            this.SurfaceExpFill = new GridExpandAndFill();
            this.SurfaceExpFill.iShape = 1;
            this.iAnnularSize = 2;
            this.dAccuracy = 0.005;
            this.dCellSize = 100.0;
            this.dA = 200.0;
        }
        #endregion

        #region Dispose Methods
        /// <summary>
        /// Releases the two grid-info objects; a second call is harmless because of the disposed
        /// flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if(geoRef != null)
                        geoRef.Dispose();
                    if(geoRefSquare != null)
                        geoRefSquare.Dispose();
                }

                this.disposed = true;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Same measure as dEstimateTerrainSteepness but with forward differences: each cell is
        /// compared with the cell iAnnularSize to its right and the one iAnnularSize below, so the
        /// last iAnnularSize rows and columns are never a base cell. Example: iAnnularSize 2, dA
        /// 200, a rise of 40 across two columns and 30 across two rows gives (1600 + 900) / 40000 =
        /// 0.0625. A flat grid gives 0, which is replaced by 1e-30.
        /// </summary>
        public static double dEstimateTerrainSteepnessGeo(ref double[,] daaTopo, int iAnnularSize, double dA)
        {
            int i, iDimension = daaTopo.GetLength(0);
            // Starts at the most negative double, so the first squared sum, which is never
            // negative, always replaces it.
            double dRunningMax = Double.MinValue;
            double dTemp;
            for (i=0; i<iDimension - iAnnularSize; i++)
            {
                for (int j=0; j<iDimension - iAnnularSize; j++)
                {
                    double dTop1 = Math.Pow(daaTopo[i, j] - daaTopo[i, j + iAnnularSize], 2.0);
                    double dTop2 = Math.Pow(daaTopo[i, j] - daaTopo[i + iAnnularSize, j], 2.0);
                    dTemp = dTop1 + dTop2;
                    if (dTemp > dRunningMax)
                    {
                        dRunningMax = dTemp;
                    }
                }
            }
            //the largest gradient squared over cell size squared
            double dGeoDepth = dRunningMax / (dA * dA);
            if (dGeoDepth == 0.0)
            {
                dGeoDepth = 1.0e-30;
            }
            
            return dGeoDepth;
        }

        /// <summary>
        /// Largest absolute height difference between cells iAnnularSize apart along any row or
        /// column, divided by dA. Unlike the steepness estimates it is not squared, and row and
        /// column differences are not added together. Example: a jump of 60 over two cells with dA
        /// 200 gives 0.3. A result of 0 is replaced by 1e-30.
        /// </summary>
        public static double dMaximumScaledSlope(ref double[,] daaTopo, int iAnnularSize, double dA)
        { 
            int iDimension = daaTopo.GetLength(0);
            double dMaxSlope = Double.MinValue;
            int i, j;
            
            double dTopDiff;
            // Row pass: each row is compared with itself shifted iAnnularSize columns.
            for(i=0; i < iDimension; i++)
            {
                j = 0;
                while(j < iDimension - iAnnularSize)
                {
                    dTopDiff = System.Math.Abs(daaTopo[i, j] - daaTopo[i, j + iAnnularSize]);
                    if (dTopDiff > dMaxSlope)
                        dMaxSlope = dTopDiff;
                    
                    j++;
                }
            }
            
            // Column pass: each column is compared with itself shifted iAnnularSize rows.
            for(j=0; j<iDimension; j++)
            {
                i = 0;
                while(i < iDimension - iAnnularSize)
                {
                    dTopDiff = System.Math.Abs(daaTopo[i, j] - daaTopo[i + iAnnularSize, j]);
                    if (dTopDiff > dMaxSlope)
                        dMaxSlope = dTopDiff;
                    
                    i++;
                }
            }
            
            double dScaledSlope = dMaxSlope / dA;
            
            if (dScaledSlope == 0.0)
            {
                dScaledSlope = 1e-30;
            }

            return dScaledSlope;
        }

        /// <summary>
        /// The heights are never read: every candidate is 1, so for any grid with at least one cell
        /// the result is 1 / dA², for example 2.5e-5 when dA is 200.
        /// </summary>
        public static double dEstimateTerrainSteepness2(ref double[,] daaTopo, int iAnnularSize, double dA)
        {
            int i, iDimension = daaTopo.GetLength(0);
            double dRunningMax = Double.MinValue;
            double dTemp;

            //sets the gradient to one everywhere, this may change
            for (i=0; i<iDimension; i++)
            {
                for (int j=0; j<iDimension; j++)
                {
                    dTemp = 1;
                    if (dTemp > dRunningMax)
                    {
                        dRunningMax = dTemp;
                    }
                }
            }

            //the largest gradient squared over cell size squared
            double dGeoDepth = dRunningMax / (dA * dA);
            if (dGeoDepth == 0.0)
            {
                dGeoDepth = 1.0e-30;
            }
            return dGeoDepth;
        }



        /// <summary>
        /// Runs the parameter-driven pipeline with this object's clamped iAnnularSize, dA,
        /// dCellSize and dAccuracy, but with the expansion and fill settings of gsEF instead of
        /// SurfaceExpFill. The result therefore uses the finite-difference interior term, and the
        /// component grids are written to files along the way.
        /// </summary>
        public double[,] daaCalculateGravity_OldInterface(ref double[,] daaTopo, ref double[,] daaDensity, GridExpandAndFill gsEF)
        {
            this.SetDomainParameters();
            return daaCalculateGravity(ref daaTopo, ref daaDensity, iAnnularSize, this.dA, this.dCellSize, dAccuracy,
                    gsEF.dPercentExpansion, gsEF.iRollOffMethod, gsEF.dRollBase, gsEF.iRollDist,
                    gsEF.iMxf, gsEF.iMxp, gsEF.dAmpLmt, gsEF.dEdgeLmt, gsEF.iEdgeWidth,
                    gsEF.iNPass, gsEF.strRefFil);
        }

        #region This is the nice interface
        /// <summary>
        /// Result is the simple Bouguer term minus the terrain correction, cell by cell. The
        /// Bouguer term uses the heights as given, while the correction works on them with their
        /// mean removed.
        /// </summary>
        public double[,] daaCalculateGravity(ref double[,] daaTopo, ref double[,] daaDensity)
        {
            int iNumRows = daaTopo.GetLength(0);
            int iNumCols = daaTopo.GetLength(1);
            double[,] daaTC = daaCalculateTC(ref daaTopo, ref daaDensity);
            double[,] daaBouguerSimple = daaCalculateSimpleBouguerGravity(ref daaTopo, ref daaDensity);

            for(int r=0; r<iNumRows; r++)
            {
                for(int c=0; c<iNumCols; c++)
                {
                    daaBouguerSimple[r,c] -= daaTC[r,c];
                }
            }

            return daaBouguerSimple;
        }

        /// <summary>
        /// Slab term 2πρh per cell from the unmodified heights, times PhysCons.G. For example ρ =
        /// 2670 and h = 100 give 2π × 2670 × 100 ≈ 1.678e6 before the G factor. Negative heights
        /// give negative values.
        /// </summary>
        public double[,] daaCalculateSimpleBouguerGravity(ref double[,] daaTopo, ref double[,] daaDensity)
        {
            int iRowCount = daaTopo.GetLength(0);
            int iColCount = daaTopo.GetLength(1);
            double[,] daaResult = new double[iRowCount, iColCount];
            const double dTwoPI = 2.0 * Math.PI;
            
            for(int i=0; i<iRowCount; i++)
            {
                for(int j=0; j<iColCount; j++)
                {
                    daaResult[i,j] = PhysCons.G*(dTwoPI * daaDensity[i,j] * daaTopo[i,j]);
                }
            }
            
            return daaResult;
        }

        /// <summary>
        /// Clamps the domain settings and removes the mean height, then adds the exterior, annular
        /// and neighbour parts and scales the sum by PhysCons.G. A null from the exterior or
        /// annular step ends the call with null. The steepness estimate is stored in the static
        /// dSigSq before the steps run; the exterior step recomputes its own copy from the same
        /// array.
        /// </summary>
        public double[,] daaCalculateTC(ref double[,] daaTopoOriginal, ref double[,] daaDensity)
        {
            Trace.IndentLevel++;
            Trace.WriteLine(" --- daaCalculateTC:  Begin");

            // Runs before anything reads dA or iAnnularSize: it keeps iAnnularSize inside the
            // weight tables and sets dA = iAnnularSize × dCellSize.
            this.SetDomainParameters();

            // Works on a new array, so the caller's heights are untouched; values become
            // departures from the mean of the cells that do not hold the −1.0e+32 marker.
            double[,] daaTopo = PaperII.daaRemoveAverage(ref daaTopoOriginal);
            double[,] daaExterior = null;
            double[,] daaAnnular = null;
            double[,] daaNeighbors = null;
            PaperII.dSigSq = PaperII.dEstimateTerrainSteepness(ref daaTopo, this.iAnnularSize, this.dA);

            daaExterior = this.daaCalculateExterior(ref daaTopo, ref daaDensity);
            if(daaExterior == null)
            {
                return null;
            }
            daaAnnular = PaperII.daaCalculateAnnular(ref daaTopo, ref daaDensity, this.iAnnularSize, this.dCellSize, this.dAccuracy);
            if(daaAnnular == null)
            {
                return null;
            }
            // GBoxNeighborsTC returns its array even after catching an exception, holding whatever
            // cells were summed before it.
            daaNeighbors = GBoxNeighborsTC(ref daaTopo, ref daaDensity);
            if(daaNeighbors == null)
            {
                return null;
            }
            
            int iRowCount = daaTopo.GetLength(0);
            int iColCount = daaTopo.GetLength(1);
            double[,] daaResult = new double[iRowCount, iColCount];

            for(int r=0; r<iRowCount; r++)
            {
                for(int c=0; c<iColCount; c++)
                {
                    // None of the three parts includes G, so a single multiplication here applies
                    // it to each.
                    daaResult[r,c] = daaExterior[r,c]*PhysCons.G + daaAnnular[r,c]*PhysCons.G + daaNeighbors[r,c]*PhysCons.G;
                }
            }
            Trace.WriteLine(" --- daaCalculateTC:  Done");
            Trace.IndentLevel--;
            return daaResult;            
        }

        /// <summary>
        /// Far-field part of the correction. It estimates steepness, chooses the number of series
        /// terms and their coefficients, and pads and fills the topography with SurfaceExpFill.
        /// Then, for each term n, it convolves powers of the padded heights with the n-th kernel in
        /// the frequency domain and combines the results with powers of the local height. The term
        /// totals are subtracted into daaGamma, which is multiplied cell by cell by density; the
        /// caller applies G. Both arrays must be the same square size.
        /// </summary>
        public double[,] daaCalculateExterior(ref double[,] daaTopo, ref double[,] daaDensity)
        {
            Console.WriteLine("\n   Input Parameters ---------------- ");
            Console.WriteLine("Annular Radius(ground units): {0}", this.dA);
            Console.WriteLine("CellSize:                     {0}", this.dCellSize);
            Console.WriteLine("Annular Radius(grid units):   {0}", this.iAnnularSize);
            Console.WriteLine("Accuracy:                     {0}", this.dAccuracy);
            Console.WriteLine("Percent Expansion:            {0}", this.SurfaceExpFill.dPercentExpansion);
            
            Trace.IndentLevel++;
            Trace.WriteLine(" --- daaCalculateExterior:  Begin");
            Trace.WriteLine($"Input Parameters ---------------- ");
            Trace.WriteLine($"Annular Radius(ground units): {this.dA}");
            Trace.WriteLine($"CellSize:                     {this.dCellSize}");
            Trace.WriteLine($"Annular Radius(grid units):   {this.iAnnularSize}");
            Trace.WriteLine($"Accuracy:                     {this.dAccuracy}");
            Trace.WriteLine($"Percent Expansion:            {this.SurfaceExpFill.dPercentExpansion}");
            ArrayTools.LogArraySize(ref daaTopo, "Topo:");
            ArrayTools.LogArrayRange(ref daaTopo, "Topo:");
            ArrayTools.LogArraySize(ref daaDensity, "Density:");
            ArrayTools.LogArrayRange(ref daaDensity, "Density:");
            
            
            //the largest gradient squared over cell size squared
            double dSigmaSquared = dEstimateTerrainSteepness(ref daaTopo, this.iAnnularSize, this.dA);
            Console.WriteLine("\nSigma Squared: {0}", dSigmaSquared);
            Trace.WriteLine($"Sigma Squared: {dSigmaSquared}");

            double[] daAccumulatedWeight;
            // Series length N and the terms Tn, the first one halved, come from σ² and dAccuracy;
            // N is at least 2 and at most the 10 tabulated kernel columns.
            int iNumIterations = iCalculateIterationsAndTN(out daAccumulatedWeight, dSigmaSquared, this.dAccuracy);
            Console.WriteLine("\nNumber of Iterations = {0}\n", iNumIterations);
            // Turns the N values of Tn into polynomial coefficients Cn; Cn−1 becomes the starting
            // coefficient of term n below.
            double[] daCN = daCalculateCN(iNumIterations, dSigmaSquared, daAccumulatedWeight);

            int iDimension = daaTopo.GetLength(0);
            int iXWidthOfTopo, iYWidthOfTopo;
            double[,] daaTopoExpanded = null;
            CPG oPGTopo = null;
            try
            {
                // The source pager lives only for the expansion. The expanded pager is disposed in
                // the finally block once its values have been copied out.
                using (CPG oPGSource = oPGArrayToCPG(ref daaTopo)) { oPGTopo = SurfaceExpFill.ExpandPager(oPGSource); }
                // Number of added rows and columns. Half of each is later used as the offset of
                // the original cells inside the expanded grid; for example, 100 rows grown to 110
                // are read back from row 5.
                iXWidthOfTopo = oPGTopo.iNRows() - daaTopo.GetLength(0);
                iYWidthOfTopo = oPGTopo.iNCols() - daaTopo.GetLength(1);

                // Fills the padded margin before the copy, so the FFT input has values there as
                // well.
                this.SurfaceExpFill.FillPager(oPGTopo);
                daaTopoExpanded = daaCPGToArray(oPGTopo);
                ArrayTools.LogArraySize(ref daaTopoExpanded, "Topo Expanded:");
                ArrayTools.LogArrayRange(ref daaTopoExpanded, "Topo Expanded:");
            }
            finally
            {
                if(oPGTopo!=null)
                {
                    oPGTopo.Dispose();
                }
            }

            int iL = daaTopoExpanded.GetLength(0);  //Because it's a square, the length is the same for all dimensions
            // iLL is the width plus the two extra columns the in-place transform works in, the
            // same widening testFFT makes; iLLL is the row count.
            int iLL = iL + 2;
            int iLLL = iL;

            // Accumulator over all terms; each term's total is subtracted from it.
            double[,] daaGamma = new double[iDimension, iDimension];
            ArrayTools.daaSetToConstant(ref daaGamma, 0.0);

            // Term n uses kernel column n and makes 2n passes, so the whole loop makes 2 + 4 + … +
            // 2N = N(N + 1) passes.
            for(int n=1; n<=iNumIterations; n++)
            {
                CSYS.ProgUpdateL(n, iNumIterations); //prints percent done
                // Starts at Cn−1. After pass m it has become Cn−1·(−1)^m·C(2n, m), the binomial
                // coefficients of a power 2n; for n = 1 the sequence is C, −2C, C.
                double dCoefficient =  daCN[n - 1];

                double[,] daaTempGamma = new double[iDimension, iDimension];
                // Kernel value at zero argument (table row 0, column n) times 2π/dA^(2n−1), the
                // same prefactor ConstructTransformByInterpolation applies. It stands in for the
                // convolution of the kernel with a constant, the m = 0 term.
                double dMult = daaGtilde[0, n] * 2.0 * Math.PI / Math.Pow(dA, (2.0 * n - 1.0));
                // Seeds every cell with C·dMult. Each pass then multiplies the running total by
                // the local height and adds the new convolution, Horner style, so this seed ends
                // up multiplied by h^(2n).
                ArrayTools.daaSetToConstant(ref daaTempGamma, dCoefficient * dMult);

                //prepare LL
                double[,] daaLL = new double[iL, iL];
                for(int i=0; i<iL; i++)
                {
                    for(int j=0; j<iL; j++)
                    {
                        daaLL[i, j] = daaTopoExpanded[i, j];
                    }
                }
                // oLHatSubN serves all 2n passes of this term; both pagers are disposed in the
                // finally block, even when a pass throws.
                CPG oLHatSubN = null;
                CPG oLL = null;
                try
                {
                    // Kernel pager for term n, built once per n at the padded size.
                    oLHatSubN = oPGcalculate2DFFTofLSubN(n, dA, iLL, iLLL, dCellSize);
                    
                    for(int m=1; m<=2*n; m++)
                    {
                        Console.WriteLine($"n = {n}\tm = {m}");
                        if (CSYS.iInteractive() == 1)
                        {
                            // The passes before this one number n(n − 1) + m − 1. For example,
                            // with N = 3, the pass n = 3, m = 6 reports 11 of 12.
                            CSYS.SetInfoLine($"Exterior: n = {n}/{iNumIterations}, m = {m}/{2*n}");
                            //00 .. 99% complete: the passes done of all N(N+1)
                            CSYS.ProgUpdateL(n*(n-1)+m-1, iNumIterations*(iNumIterations+1));
                        }

                        // A fresh pager is made from daaLL on every pass because the transform and
                        // the formula below work in place; the last pass's pager is disposed first.
                        if(oLL != null) { oLL.Dispose(); }
                        oLL = oPGArrayToCPG(ref daaLL);

                        // Widens the pager by two columns before the forward transform (flag 0).
                        oLL.ReAllocate(iLLL, iLL);

                        CFFT2.TransPG(oLL, 0);

                        // The kernel pager has the same rows and widened columns as oLL, with each
                        // value repeated in two adjacent columns. The element-wise product
                        // therefore scales both numbers of each column pair by the same real
                        // factor.
                        CPGEXP oPGEXP = CPGEXP.Create();
                        try
                        {
                            oPGEXP.AddPager(oLL, "TempForFFT");
                            oPGEXP.AddPager(oLHatSubN, "LHatSubN");
                            //Change the value of TempForFFT
                            string strFormula = "TempForFFT = LHatSubN * TempForFFT;";
                            oPGEXP.DoFormula(strFormula, 1024);
                        }
                        finally
                        {
                            if(oPGEXP!=null)
                            {
                                oPGEXP.Dispose();
                            }
                        }

                        // Back transform (flag 1); the two extra columns are then dropped, so the
                        // pager is iL square again.
                        CFFT2.TransPG(oLL, 1); 

                        oLL.ReAllocate(iLLL, iLL - 2);

                        // Convolution of the kernel with h^m at the padded size; only the window
                        // over the original cells is kept below.
                        double[,] daaIntegralVal = daaCPGToArray(oLL);

                        //prepare y coefficient
                        dCoefficient = (-1.0) * dCoefficient * (2.0 * n + 1.0 - m) / m;

                        double[,] daaY = new double[iDimension, iDimension];
                        for(int r=0; r<iDimension; r++)
                        {
                            for(int c=0; c<iDimension; c++)
                            {
                                // Crops the convolution back to the original cells and folds it
                                // into the total: total × local height + coefficient ×
                                // convolution. For n = 1, after both passes a cell holds C·(Y2 −
                                // 2h·Y1 + h²·dMult).
                                daaY[r, c] = daaIntegralVal[r + iXWidthOfTopo / 2, c + iYWidthOfTopo / 2];
                                daaTempGamma[r, c] = dCoefficient * daaY[r, c] + daaTempGamma[r, c] * daaTopo[r, c];
                            }
                        } // End C loop

                        // Raises daaLL to the next power for pass m + 1; the product made after
                        // the last pass is not read.
                        for (int r=0; r<iL; r++)
                        {
                            for (int c=0; c<iL; c++)
                                daaLL[r, c] = daaLL[r,c] * daaTopoExpanded[r,c];
                        }
                    } // End inner For
                }
                finally
                {
                    //should delete all allocated pagers - CPG
                    if(oLHatSubN != null)
                    {
                        oLHatSubN.Dispose();
                    }
                    if(oLL != null)
                    {
                        oLL.Dispose();
                    }
                }
                // Each term is subtracted, so daaGamma ends as minus the sum of the term totals.
                for(int r=0; r<iDimension; r++)
                {
                    for(int c=0; c<iDimension; c++)
                    {
                        daaGamma[r,c] -= daaTempGamma[r,c];
                    }
                }
            } // End Outer For
            
            // Density is applied once at the end, so each output cell's own density scales its
            // whole far-field sum.
            ArrayTools.daaMultiplyByArray(ref daaGamma, daaDensity);
            Trace.WriteLine(" --- daaCalculateExterior:  done");
            Trace.IndentLevel--;
            return daaGamma;
        } // End Method
        
        /// <summary>
        /// Exact-match lookup: it returns the column iN value only when dX equals a tabulated x
        /// exactly, such as 2.5, and 0.0 for any value between rows, such as 2.25. dCalculateGTilde
        /// interpolates instead.
        /// </summary>
        public double dLookupGTilde(int iN, double dX)
        {
            int iSize = daaGtilde.GetLength(0);
            for(int i=0; i<iSize; i++)
            {
                if (daaGtilde[i, 0] == dX)
                {
                    return daaGtilde[i, iN];
                }
            }
            return 0.0;
        }
        
        /// <summary>
        /// Replaces each dimensionless wavenumber magnitude in daaK with 2π/dA^(2iN−1) times the
        /// column iN value, interpolated by a spline through all 81 table points. Every magnitude
        /// must lie in [0, 32], and iN must be 1..10, or dCalculateGTilde throws.
        /// </summary>
        public static void ConstructTransformByInterpolation(int iN, double dA, ref double[,] daaK)
        {
            double[] daX = new double[daaGtilde.GetLength(0)];
            double[] daY = new double[daaGtilde.GetLength(0)];
            int i;
            for(i=0; i<daaGtilde.GetLength(0); i++)
            {
                daX[i] = daaGtilde[i, 0];
                daY[i] = daaGtilde[i, iN];
            }

            //Cyclical spline interpolation
            double[] daInterpolation = MathFunctions.daBuildSplineInterpolation(ref daX, ref daY);
            
            //Construct transform
            double dPrefactor =  2.0*Math.PI/(Math.Pow(dA, (2.0*iN - 1.0)));
            int widthX = daaK.GetLength(0);
            int widthY = daaK.GetLength(1);
            
            for(int ix=0; ix<widthX; ix++)
            {
                for(int iy=0; iy<widthY; iy++)
                {
                    daaK[ix, iy] = dPrefactor * dCalculateGTilde(iN, daaK[ix, iy], ref daInterpolation);
                }
            }
        }

        /// <summary>
        /// Builds an ikySize square of wavenumber magnitude times dA, with zero wavenumber at index
        /// ikySize/2 on each axis; ikxSize does not affect the result. Along an axis, index i holds
        /// (i − N/2)·2π·dA/(N·dDx): with N = 8, dDx = 100 and dA = 200, index 0 is −2π, index 4 is
        /// 0 and index 7 is 1.5π. The largest magnitude is √2·π·dA/dDx.
        /// </summary>
        public static double[,] GenerateWaveNumberMagnitudes(double dA, int ikxSize, int ikySize, double dDx)
        {
            double[,] daaK = new double[ikySize, ikySize];
            double[] dakSq = new double[ikySize];
            double dOneHalfNx = ikySize / 2 + 1;
            double dNxDx = ikySize * dDx;
            double dScale = 2.0 * Math.PI * dA;
            int i, j;

            for (i=1; i<=ikySize; i++)
            {
                double d = (i - dOneHalfNx) * dScale / dNxDx;
                dakSq[i - 1] = d * d;
            }
            for (i=0; i<ikySize; i++)
            {
                for (j=0; j<ikySize; j++)
                {
                    daaK[i, j] = Math.Sqrt(dakSq[i] + dakSq[j]);
                }
            }

            return daaK;
        }

        /// <summary>
        /// Swaps diagonal quadrants in place, so for an even size N the zero-wavenumber cell at
        /// (N/2, N/2) moves to (0, 0), where an FFT puts it. Each swap exchanges a pair once, so
        /// running the shift twice restores the input.
        /// </summary>
        public static void FftShift(ref double[,] daaK)
        {
            int iHalfRows = daaK.GetLength(0) / 2;
            int iDimension = daaK.GetLength(1);
            int iHalfColumns = iDimension / 2;
            int i, j, jj;

            double temp;
            for (i=0; i<iHalfRows; i++)
            {
                for (j=0; j<iHalfColumns; j++)
                {
                    temp = daaK[i, j];
                    daaK[i, j] = daaK[i + iHalfRows, j + iHalfColumns];
                    daaK[i + iHalfRows, j + iHalfColumns] = temp;
                }

                for (jj=iHalfColumns; jj<iDimension; jj++)
                {
                    temp = daaK[i, jj];
                    daaK[i, jj] = daaK[i + iHalfRows, jj - iHalfColumns];
                    daaK[i + iHalfRows, jj - iHalfColumns] = temp;
                }
            }
        }

        /// <summary>
        /// Copies columns 0 to W/2 − 1, where W is the current width, into adjacent pairs: column k
        /// goes to 2k and 2k + 1. Walking k downward writes only at or beyond k, so no source
        /// column is overwritten before it is read. With W = 10, columns 0..4 fill all ten, and the
        /// remaining original columns are discarded.
        /// </summary>
        public static void FoldFrequencies(ref double[,] daaK)
        {
            int iMaxIndex = daaK.GetLength(1) / 2 -1;
            int iWidthOuter = daaK.GetLength(0);
            int k;
            for(int j=iWidthOuter-1; j>=0; j--)
            {
                k = iMaxIndex;
                while(k>=0)
                {
                    daaK[j, k * 2] = daaK[j, k];
                    daaK[j, k * 2 + 1] = daaK[j, k];
                    k--;
                }
            }
        }

        /// <summary>
        /// Kernel pager for term iN, laid out to multiply an in-place transform of a pager with
        /// ikySize rows and ikySize + 2 columns. It builds magnitudes, shifts them to FFT order,
        /// interpolates the kernel, adds two columns and duplicates columns in pairs. Only ikySize
        /// sets the size; the caller owns and disposes the pager.
        /// </summary>
        public static CPG oPGcalculate2DFFTofLSubN(int iN, double dA, int ikxSize, int ikySize, double dDx)
        {
             double[,] daaK = GenerateWaveNumberMagnitudes(dA, ikxSize, ikySize, dDx);

             FftShift(ref daaK);
             ConstructTransformByInterpolation(iN, dA, ref daaK);
             ArrayTools.AddTwoColumnsToArray(ref daaK);
             FoldFrequencies(ref daaK);
             return oPGArrayToCPG(ref daaK);
        }
        
        /// <summary>
        /// Returns 2·s/((σ² + 1)^¼·√(nπ))·t^(2n), with t = σ/(1 + √(σ² + 1)), the same ratio
        /// iCalculateIterationsAndTN uses, and s = +1 for odd n and −1 for even n. Example: σ² = 1,
        /// n = 1 gives t ≈ 0.4142 and t² ≈ 0.1716; the denominator is ≈ 1.1892 × 1.7725 ≈ 2.108, so
        /// the result is ≈ 0.163.
        /// </summary>
        public double BenderOrszag(double sigmaSq, int n)
        {
                 double sigma = Math.Sqrt(sigmaSq);
                 double temp = sigmaSq + 1.0;
                 double temp2 = (n % 2 == 0) ? -1.0 : 1.0;
                 double temp3 = temp2 / (Math.Pow(temp, 0.25) * Math.Sqrt(n * Math.PI));
                 double temp4 = Math.Pow(sigma / (1 + Math.Sqrt(temp)), 2 * n);
                 return (2.0 * temp3 * temp4);
        }

        /// <summary>
        /// Same expression, with iAnnularSize taken as σ² and the sign reversed by parity (+1 for
        /// even n). For example, iAnnularSize 2 gives t = √2/(1 + √3) ≈ 0.518.
        /// </summary>
        public double BenderOrszag(int n)
        {
            double sigmaSq = this.iAnnularSize;
            double sigma = Math.Sqrt(sigmaSq);
            double temp = sigmaSq + 1.0;
            double temp2 = ( n % 2 == 0)?1.0 : -1.0;
            double temp3 = temp2 / (Math.Pow(temp, 0.25) * Math.Sqrt(n * Math.PI));
            double temp4 = Math.Pow(sigma/(1.0 + Math.Sqrt(temp)), 2*n);
            Trace.WriteLine($"BenderOrsZag: SigmaSq = {sigmaSq}, CellSize = {this.dCellSize}");
            return (2.0 * temp3 * temp4);
        }

        /// <summary>
        /// For each cell, sums the gravity at the cell's own position of one prism per adjacent
        /// cell, running from the cell's height to the neighbour's, times the neighbour's density;
        /// the caller applies G. Height differences of 0.001 or less are skipped. An exception
        /// stops the sweep and is only traced, so cells not yet reached stay at zero.
        /// </summary>
        public double[,] GBoxNeighborsTC(ref double[,] daaTopo, ref double[,] rho)
        {
            Trace.IndentLevel++;
            Trace.WriteLine(" --- GBoxNeighbors:  Begin");

            int iRows = daaTopo.GetLength(0);
            int iCols = daaTopo.GetLength(1);
            double[,] TnTop = new double[iRows, iCols];

            try
            {
                // One prism serves all four neighbours. It covers x from dCellSize/2 to dCellSize
                // with y symmetric about zero, the near half of the +x neighbour, and a quarter
                // turn about the vertical axis carries it onto each other neighbour's near half.
                // So only its depth changes from use to use.
                Prism Tprism = PaperII.HalfCellNeighbor(this.dCellSize);
                Point3D rp = new Point3D();
                rp.X = 0.0;
                rp.Y = 0.0;
                rp.Z = 0.0;

                GBoxCoreCalculations oGBoxCore = new GBoxCoreCalculations();
                for(int i=0; i<iRows; i++)
                {
                    for(int j=0; j<iCols; j++)
                    {
                        List<MassElement> ml = AjacentCellMassElements(ref daaTopo, ref rho, i, j);
                        foreach(MassElement m in ml)
                        {
                            // The prism spans z from 0 to daaTopo[i, j] − m.Z; equal heights
                            // within 0.001 add nothing.
                            double dZTop = daaTopo[i,j] - m.Z;

                            if(System.Math.Abs(dZTop) > 0.001 )
                            {
                                Tprism.BottomRight.Z = dZTop;
                                TnTop[i,j]+=(oGBoxCore.GetGravityResponseOfPrismAtObservationPoint(Tprism, rp) * m.Rho);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Trace.TraceInformation($"{e.Message}");
            }

            Trace.WriteLine(" --- GBoxNeighbors:  Done");
            Trace.IndentLevel--;
            return TnTop;
        }

        /// <summary>
        /// Collects up to four edge neighbours (above, left, below, right). Corner cells get two,
        /// other border cells three, and diagonals are never included.
        /// </summary>
        public static List<MassElement> AjacentCellMassElements(ref double[,] z, ref double[,] rho,
                                                                     int idx0, int idx1)
        {
            List<MassElement> massElements = new List<MassElement>();

            if(idx0 > 0)
            {
                massElements.Add(new MassElement(z[idx0 - 1, idx1], rho[idx0 - 1, idx1]));
            }
            if(idx1 > 0)
            {
                massElements.Add(new MassElement(z[idx0, idx1 - 1], rho[idx0, idx1 - 1]));
            }
            if(idx0 < z.GetLength(0) - 1)
            {
                massElements.Add(new MassElement(z[idx0 + 1, idx1], rho[idx0 + 1, idx1]));
            }
            if(idx1 < z.GetLength(1) - 1)
            {
                massElements.Add(new MassElement(z[idx0, idx1 + 1], rho[idx0, idx1 + 1]));
            }
            return massElements;
        }

        /// <summary>
        /// For dx = 100 the prism spans x from 50 to 100 and y from −50 to 50, with both z values
        /// at 0 until the caller sets the depth.
        /// </summary>
        public static Prism HalfCellNeighbor(double dx)
        {
            Prism p = new Prism();
            p.TopLeft.X = dx / 2.0;
            p.TopLeft.Y = -(dx / 2.0);
            p.TopLeft.Z = 0;
            p.BottomRight.X = dx;
            p.BottomRight.Y = dx / 2.0;
            p.BottomRight.Z = 0;
            return p;
        }
        #endregion

        #region Old Interface
        /// <summary>
        /// Pager front end. It checks that both pagers are square and the same size, copies them to
        /// arrays and runs the parameter-driven pipeline with annular size 3, dA = 3·dDx and
        /// accuracy 0.005, regardless of this object's properties. On success oPGGravity holds a
        /// new pager. On a null result, or after an exception reported through DisplayException, it
        /// holds an empty pager and false is returned. The caller owns oPGGravity in every case.
        /// </summary>
        public bool bCalculateSingleLayerGravity(ref CPG oPGTopo, ref CPG oPGDensity, out CPG oPGGravity, double dDx, double dPercentExpansion,
                    int iRollOffMethod, double dRollBase, int iRollDist, int iMxf, int iMxp, 
                    double dAmpLmt, double dEdgeLmt, int iEdgeWidth, int iNPass, string strRefFil)
        {
           
            //Setup domain parameters
            int iAnnularSize = 3;               //this must be the same as in dEstimateTerrainSteepness

            //set the annular radius equal to three times the annular size (first guess)
            double dA = iAnnularSize * dDx;
            double dAccuracy = 0.005; //Hardcoded for now had to be the same in testApp and throughout this

            try
            {
                // Only the column counts of the two pagers are compared with each other; since
                // each must be square, equal columns also mean equal rows.
                if((oPGTopo.iNCols() != oPGTopo.iNRows()) ||
                   (oPGDensity.iNCols() != oPGDensity.iNRows()) ||
                   (oPGTopo.iNCols() != oPGDensity.iNCols()))
                {
                    throw new ApplicationException("The two grids do not have identical dimensions\r\nTODO maybe throw an illegal argument exception?");
                }

                //Convert the cpgs to arrays (just to get the ideas working)
                double[,] daaTopo = daaCPGToArray(oPGTopo);
                double[,] daaDensity = daaCPGToArray(oPGDensity);
                
                DateTime timeBefore = System.DateTime.Now;
                double[,] daaGravity = this.daaCalculateGravity(ref daaTopo, ref daaDensity, iAnnularSize, dA, dDx, dAccuracy,
                                                    dPercentExpansion, iRollOffMethod, dRollBase, iRollDist, iMxf, iMxp, dAmpLmt, 
                                                    dEdgeLmt, iEdgeWidth, iNPass, strRefFil);
                TimeSpan ts = DateTime.Now - timeBefore;
                Console.WriteLine("The total time was approximately " + ts);

                if (daaGravity != null)
                {
                    oPGGravity = oPGArrayToCPG(ref daaGravity);
                    return true;
                }
                else
                {
                    // Empty 0 × 0 pager, so oPGGravity is assigned on every path.
                    oPGGravity = CPG.Create(0, 0, 5);
                    return false;
                }
            }
            catch(Exception oE)
            {
                DisplayException(oE);
                oPGGravity = CPG.Create(0, 0, 5);
                return false;
            }
        }

        /// <summary>
        /// Parameter-driven pipeline. On mean-removed heights it sums the exterior, annular and
        /// finite-difference interior parts, subtracts that sum from 2πρh of the original heights
        /// and scales the result by PhysCons.G. Any part returning null makes the whole result
        /// null. Each part is also written out under the names Exterior_OI.grd, Annular_OI.grd and
        /// Interior_OI.grd.
        /// </summary>
        public double[,] daaCalculateGravity(ref double[,] daaTopoOriginal, ref double[,] daaDensity, int iAnnularSize, double dA,
                        double dDx, double dAccuracy, double dPercentExpansion, int iRollOffMethod, double dRollBase,
                        int iRollDist, int iMxf, int iMxp, double dAmpLmt, double dEdgeLmt, int iEdgeWidth, int iNPass, string strRefFil)
        {
            double[,] daaTopo = daaRemoveAverage(ref daaTopoOriginal);
            double[,] daaExterior = null;
            double[,] daaAnnular = null;
            double[,] daaInterior = null;

            Console.WriteLine("\n ****** Beginning Exterior Calculation ******");
            DateTime timeBefore = System.DateTime.Now;
            daaExterior = daaCalculateExterior(ref daaTopo, ref daaDensity, dA, dDx, iAnnularSize, dAccuracy, dPercentExpansion,
                                iRollOffMethod, dRollBase, iRollDist, iMxf, iMxp, dAmpLmt, dEdgeLmt, iEdgeWidth, iNPass, strRefFil);
            TimeSpan ts = DateTime.Now - timeBefore;
            if (daaExterior == null)
            {
                return null;
            }
            Console.WriteLine();
            Console.WriteLine("Exterior Calculation Complete: " + ts);
            Console.WriteLine("-------------------------------------\n");
            
            
            Console.WriteLine("\n ****** Beginning Annular Calculation ******");
            timeBefore = System.DateTime.Now;
            daaAnnular = daaCalculateAnnular(ref daaTopo, ref daaDensity, iAnnularSize, dDx, dAccuracy);
            ts = DateTime.Now - timeBefore;
            if (daaAnnular == null)
            {
                return null;
            }
            Console.WriteLine("Annular Calculation Complete: " + ts);
            Console.WriteLine("-------------------------------------\n");

            Console.WriteLine("\n ****** Beginning Interior Calculation ******");
            timeBefore = System.DateTime.Now;
            // The interior part leaves its outer ring of cells at zero.
            daaInterior = daaCalculateInterior(ref daaTopo, ref daaDensity, dDx);
            ts = DateTime.Now - timeBefore;
            if (daaInterior == null)
            {
                return null;
            }
            Console.WriteLine("Interior Calculation Complete: " + ts);
            Console.WriteLine("-------------------------------------\n");

            Console.WriteLine("\n ****** Sum Gamma corrections, convert to Gravity ******");
            int iRows = daaTopo.GetLength(0);
            int iCols = daaTopo.GetLength(1);
            
            Console.WriteLine("(NX,NY): ({0},{1})", iCols, iRows);
            
            GridIO.WriteSquareArrayToGrid("Exterior_OI.grd", daaExterior, iCols );
            GridIO.WriteSquareArrayToGrid("Annular_OI.grd", daaAnnular, iCols );
            GridIO.WriteSquareArrayToGrid("Interior_OI.grd", daaInterior, iCols);

            double[,] daaGravity = new double[iRows, iCols];
            for (int r=0; r<iRows; r++)
            {
                for(int c=0; c<iCols; c++)
                {
                    daaGravity[r, c] = daaExterior[r, c] + daaAnnular[r, c] + daaInterior[r, c];
                }
            }

            for (int r=0; r<iRows; r++)
            {
                for(int c=0; c<iCols; c++)
                {
                    // Uses daaTopoOriginal, not the mean-removed copy, so the slab term keeps
                    // absolute heights while the corrections use departures from the mean.
                    daaGravity[r,c] = PhysCons.G*((2.0 * System.Math.PI * daaDensity[r,c] * daaTopoOriginal[r,c]) - daaGravity[r,c]);
                }
            }

            Console.WriteLine("-------------------------------------\n");
            return daaGravity;
        }

        /// <summary>
        /// Returns a new array of departures from the mean. Cells equal to −1.0e+32 are left out of
        /// the mean and copied through unchanged. Example: 10, 20, −1.0e+32, 30 gives a mean of 20
        /// and the output −10, 0, −1.0e+32, 10. If every cell holds the marker, the mean is NaN,
        /// but no output cell uses it.
        /// </summary>
        public static double[,] daaRemoveAverage(ref double[,] daaInput)
        {
            int iRowWidth = daaInput.GetLength(0);
            int iColWidth = daaInput.GetLength(1);
            double[,] daaOutput = new double[iRowWidth, iColWidth];
            double dRunningSum = 0.0;
            int iCountSum = 0;

            for(int r=0; r<iRowWidth; r++)
            {
                for(int c=0; c<iColWidth; c++)
                {
                    if(daaInput[r, c] != -1.0e+32)
                    {
                        dRunningSum += daaInput[r, c];
                        iCountSum++;
                    }
                }
            }

            double dAverage = dRunningSum/iCountSum;

            for(int r=0; r<iRowWidth; r++)
            {
                for(int c=0; c<iColWidth; c++)
                {
                    if(daaInput[r, c] != -1.0e+32)
                    {
                        daaOutput[r, c] = (daaInput[r, c] - dAverage);
                    }
                    else
                    {
                        daaOutput[r, c] = -1.0e+32;
                    }
                }
            }
            return daaOutput;
        }

        /// <summary>
        /// Same series and FFT steps as the instance daaCalculateExterior, with every setting
        /// passed in. The padding is done by CPGU.Expand and CPGU.Fill using the given expansion
        /// and fill arguments instead of SurfaceExpFill, and the progress bar advances once per
        /// term rather than once per pass.
        /// </summary>
        private static double[,] daaCalculateExterior(ref double[,] daaTopo, ref double[,] daaDensity, double dA, double dDx,
                            int iAnnularSize, double dAccuracy, double dPercentExpansion, int iRollOffMethod, double dRollBase, 
                            int iRollDist, int iMxf, int iMxp, double dAmpLmt, double dEdgeLmt, int iEdgeWidth, int iNPass, string strRefFil)
        {
            Console.WriteLine("\n   Input Parameters ---------------- ");
            Console.WriteLine("Annular Radius(ground units): {0}", dA);
            Console.WriteLine("CellSize:                     {0}", dDx);
            Console.WriteLine("Annular Radius(grid units):   {0}", iAnnularSize);
            Console.WriteLine("Accuracy:                     {0}", dAccuracy);
            Console.WriteLine("Percent Expansion:            {0}", dPercentExpansion);
            
            Trace.Indent();
            Trace.WriteLine($"\n   Input Parameters ---------------- ");
            Trace.WriteLine($"Annular Radius(ground units): {dA}");
            Trace.WriteLine($"CellSize:                     {dDx}");
            Trace.WriteLine($"Annular Radius(grid units):   {iAnnularSize}");
            Trace.WriteLine($"Accuracy:                     {dAccuracy}");
            Trace.WriteLine($"Percent Expansion:            {dPercentExpansion}");
            ArrayTools.LogArraySize(ref daaTopo, "Topo:");
            ArrayTools.LogArrayRange(ref daaTopo, "Topo:");
            ArrayTools.LogArraySize(ref daaDensity, "Density:");
            ArrayTools.LogArrayRange(ref daaDensity, "Density:");

            //the largest gradient squared over cell size squared
            double dSigmaSquared = dEstimateTerrainSteepness(ref daaTopo, iAnnularSize, dA);
            Console.WriteLine("\nSigma Squared: {0}", dSigmaSquared);
            Trace.WriteLine($"Sigma Squared: {dSigmaSquared}");

            double[] daAccumulatedWeight;
            int iNumIterations = iCalculateIterationsAndTN(out daAccumulatedWeight, dSigmaSquared, dAccuracy);
            Console.WriteLine("\nNumber of Iterations = {0}\n", iNumIterations);
            double[] daCN = daCalculateCN(iNumIterations, dSigmaSquared, daAccumulatedWeight);

            int iDimension = daaTopo.GetLength(0);
            int iXWidthOfTopo, iYWidthOfTopo;
            double[,] daaTopoExpanded = null;
            CPG oPGTopo = null;
            try
            {
                // Created small and handed to the expansion call as its output pager; disposed in
                // the finally block after its values are copied out.
                oPGTopo = CPG.Create(1, 1, 5);
                using (CPG oPGSource = oPGArrayToCPG(ref daaTopo)) { CPGU.Expand(oPGSource, oPGTopo, dPercentExpansion, 0, 0, 0); }
                iXWidthOfTopo = oPGTopo.iNRows() - daaTopo.GetLength(0);
                iYWidthOfTopo = oPGTopo.iNCols() - daaTopo.GetLength(1);

                CPGU.Fill(oPGTopo, iRollOffMethod, dRollBase, iRollDist, iMxf, iMxp, dAmpLmt, dEdgeLmt, iEdgeWidth, iNPass, strRefFil);
                daaTopoExpanded = daaCPGToArray(oPGTopo);
                ArrayTools.LogArraySize(ref daaTopoExpanded, "Topo Expanded:");
                ArrayTools.LogArrayRange(ref daaTopoExpanded, "Topo Expanded:");
            }
            finally
            {
                if(oPGTopo!=null)
                {
                    oPGTopo.Dispose();
                }
            }

            int iL = daaTopoExpanded.GetLength(0);  //Because it's a square, the length is the same for all dimensions
            int iLL = iL + 2;
            int iLLL = iL;

            double[,] daaGamma = new double[iDimension, iDimension];
            for(int r=0; r<iDimension; r++)
            {
                for(int c=0; c<iDimension; c++)
                {
                    daaGamma[r,c] = 0.0;
                }
            }

            for(int n=1; n<=iNumIterations; n++)
            {
                CSYS.ProgUpdateL(n, iNumIterations); //prints percent done
                double dCoefficient =  daCN[n - 1];

                double[,] daaTempGamma = new double[iDimension, iDimension];
                // Same zero-argument seed as the instance version: table row 0, column n, times
                // 2π/dA^(2n−1).
                double dMult = daaGtilde[0, n] * 2.0 * Math.PI / Math.Pow(dA, (2.0 * n - 1.0));
                
                for(int i=0; i<iDimension; i++)
                {
                    for(int j=0; j<iDimension; j++)
                    {
                        daaTempGamma[i, j] = dCoefficient * dMult;
                    }
                }

                //prepare LL
                double[,] daaLL = new double[iL, iL];
                for(int i=0; i<iL; i++)
                {
                    for(int j=0; j<iL; j++)
                    {
                        daaLL[i, j] = daaTopoExpanded[i, j];
                    }
                }
                CPG oLHatSubN = null;
                CPG oPGTempForFFT = null;
                try
                {
                    oLHatSubN = oPGcalculate2DFFTofLSubN(n, dA, iLL, iLLL, dDx);

                    // 2n passes per term. Each pass builds a fresh pager from daaLL, because the
                    // transform and the formula change the pager in place.
                    for(int m=1; m<=2*n; m++)
                    {
                        Console.WriteLine($"n = {n}\tm = {m}");
                        if (CSYS.iInteractive() == 1)
                        {
                            CSYS.SetInfoLine($"Exterior: n = {n}/{iNumIterations}, m = {m}/{2*n}");
                        }

                        if(oPGTempForFFT != null) { oPGTempForFFT.Dispose(); }
                        oPGTempForFFT = oPGArrayToCPG(ref daaLL);
                        // Widens by two columns for the in-place forward transform; the inverse is
                        // followed by a trim back to iL columns.
                        oPGTempForFFT.ReAllocate(iLLL, iLL);
                        CFFT2.TransPG(oPGTempForFFT, 0);

                        CPGEXP oPGEXP = CPGEXP.Create();
                        try
                        {
                            oPGEXP.AddPager(oPGTempForFFT, "TempForFFT");
                            oPGEXP.AddPager(oLHatSubN, "LHatSubN");
                            string strFormula = "TempForFFT = LHatSubN * TempForFFT;";
                            oPGEXP.DoFormula(strFormula, 1024);
                        }
                        finally
                        {
                            if(oPGEXP!=null)
                            {
                                oPGEXP.Dispose();
                            }
                        }

                        CFFT2.TransPG(oPGTempForFFT, 1);
                        oPGTempForFFT.ReAllocate(iLLL, iLL - 2);
                        double[,] daaIntegralVal = daaCPGToArray(oPGTempForFFT);
                        // Coefficient sequence Cn−1·(−1)^m·C(2n, m); for n = 1 the values over the
                        // passes are −2C and then C.
                        dCoefficient = (-1.0) * dCoefficient * (2.0 * n + 1.0 - m) / m;
                        double[,] daaY = new double[iDimension, iDimension];
                        for(int i=0; i<iDimension; i++)
                        {
                            for(int j=0; j<iDimension; j++)
                            {
                                // The crop offset is half the rows and half the columns the
                                // expansion added.
                                daaY[i, j] = daaIntegralVal[i + iXWidthOfTopo / 2, j + iYWidthOfTopo / 2];
                                daaTempGamma[i, j] = dCoefficient * daaY[i, j] + daaTempGamma[i, j] * daaTopo[i, j];
                            }
                        }

                        // Next power of the padded heights, used by the following pass.
                        for (int i=0; i<iL; i++)
                        {
                            for (int j=0; j<iL; j++)
                                daaLL[i, j] = daaLL[i, j] * daaTopoExpanded[i, j];
                        }
                    } 
                }
                finally
                {
                    //should delete all allocated pagers - CPG
                    if(oLHatSubN != null)
                    {
                        oLHatSubN.Dispose();
                    }
                    if(oPGTempForFFT != null)
                    {
                        oPGTempForFFT.Dispose();
                    }
                }
                // Subtracts each term's total; density is applied once after all terms.
                for(int i=0; i<iDimension; i++)
                {
                    for(int j=0; j<iDimension; j++)
                    {
                        daaGamma[i, j] = daaGamma[i, j] - daaTempGamma[i, j];
                    }
                }
            }
            ArrayTools.daaMultiplyByArray(ref daaGamma, daaDensity);
            return daaGamma;
        }

        /// <summary>
        /// σ²: the largest squared height change over iAnnularSize cells, with the row and column
        /// backward differences added, divided by dA². With dA = iAnnularSize × cell size this is a
        /// squared slope; iAnnularSize 2, cell 100 and changes of 50 along both axes give (2500 +
        /// 2500) / 40000 = 0.125. A flat grid yields 1e-30, so later divisions by σ² stay finite. A
        /// grid no wider than iAnnularSize leaves no pair to compare and returns Double.MinValue /
        /// dA², a large negative number.
        /// </summary>
        public static double dEstimateTerrainSteepness(ref double[,] daaTopo, int iAnnularSize, double dA)
        {
            int i, iDimension = daaTopo.GetLength(0);
            double dRunningMax = Double.MinValue;
            double dTemp1, dTemp2, dTemp3;

            for (i = iAnnularSize; i < iDimension; i++)
            {
                for (int j = iAnnularSize; j < iDimension; j++)
                {
                    dTemp1 = Math.Pow((daaTopo[i, j] - daaTopo[i, j - iAnnularSize]), 2.0);
                    dTemp2 = Math.Pow((daaTopo[i, j] - daaTopo[i - iAnnularSize, j]), 2.0);
                    dTemp3 = dTemp1 + dTemp2;
                    if (dTemp3 > dRunningMax)
                    {
                        dRunningMax = dTemp3;
                    }
                }
            }

            //the largest gradient squared over cell size squared
            double dGeoDepth = dRunningMax / (dA * dA);

            if (dGeoDepth == 0.0)
            {
                dGeoDepth = 1.0e-30;
            }
            
            return dGeoDepth;
        }

        /// <summary>
        /// Computes the series terms T0, T1, … as fixed ten-point weighted sums over nodes x_k =
        /// t(1 − ψ_k²), with t = σ/(1 + √(1 + σ²)). It stops once a term from T2 on satisfies
        /// |Tn|·(1 + σ² + √(1 + σ²)) ≤ dAccuracy. The stopping index is returned, so the converged
        /// term is not kept: stopping at n = 4 returns 4 with daTN = T0/2, T1, T2, T3. Without
        /// convergence the count is capped at 10.
        /// </summary>
        private static int iCalculateIterationsAndTN(out double[] daTN, double dSigmaSquared, double dAccuracy)
        {
            int iMaxIterations = daaGtilde.GetLength(1) - 1; //1 is not a magic number.  It MUST be 1.

            int iN = 0; //this is the number of iterations the user would like to compute
            //psi values and weights
            double[] daPsi = {0.0765, 0.2278, 0.3737, 0.5109,
                              0.6361, 0.7463, 0.8391, 0.9122, 0.964, 0.9931};
            // ψ values and weights pair up by index; the node loop below reads ten of each.
            double[] daWeight = {0.1528, 0.1492, 0.1421, 0.1317,
                                 0.1182,    0.1019, 0.0833, 0.0627, 0.0406, 0.0176};

            double[] daTrigArray = new double[iMaxIterations+2];
           
            double[] daX = new double[daPsi.Length];
            double dSqrtSigmaSquared = Math.Sqrt(dSigmaSquared);
            // t satisfies 2t/(1 − t²) = σ; for example, σ² = 1 gives t ≈ 0.4142. Every ψ lies
            // strictly between 0 and 1, so each node is below t, which keeps σ²(1 − x²)² − 4x²
            // positive under the square root below.
            double dTemp = dSqrtSigmaSquared / (1.0 + Math.Sqrt(1.0 + dSigmaSquared));
            for (int i = 0; i < daPsi.Length; i++)
            {
                daX[i] = dTemp - dTemp * (daPsi[i] * daPsi[i]);
            }
            
            // Runs at most 11 times, for n = 0..10; daTrigArray has room for 12 values.
            for(iN=0; iN<=iMaxIterations; iN++)
            {
                double dTempSum = 0.0;
                // Loops over the ten nodes; iMaxIterations is also 10 here, so this bound depends
                // on the table having 11 columns.
                for(int k = 0; k<iMaxIterations; k++)
                {
                    double dXK = daX[k];
                    dTempSum += daPsi[k] * daWeight[k] * Math.Pow(dXK, 2.0 * iN + 2.0) /
                                    (Math.Pow((1.0 - dXK * dXK), 2.0) *
                                     Math.Sqrt(dSigmaSquared * Math.Pow((1.0 - dXK * dXK), 2.0) - 4.0 * (dXK * dXK)));
                }
                // The factor (−1)^n makes the signs of the terms alternate.
                double dTN = Math.Pow(-1.0, iN) * (64 * dTemp / (Math.PI * dSigmaSquared)) * dTempSum;
                daTrigArray[iN] = dTN;
                
                if (iN > 1)
                {
                    double dTemp1 = Math.Abs(dTN) * (1.0 + dSigmaSquared + Math.Sqrt(1.0 + dSigmaSquared));
                    if (dTemp1 <= dAccuracy)
                    {
                        break;
                    }
                }
            }
            //limit iN to the number of tabulated columns
            if (iN > iMaxIterations)
            {
                iN = iMaxIterations;
            }
            
            // Keeps the terms before the stopping index; the first is halved before it enters the
            // cosine sum in daCalculateCN.
            daTN = new double[iN];
            for (int i=0; i<iN; i++)
            {
                daTN[i] = daTrigArray[i];
            }

            daTN[0] = daTN[0] / 2.0;
            
            Console.WriteLine();
            Console.WriteLine("Tn Coefficients:");
            for(int i=0; i<daTN.Length; i++)
            {
                Console.WriteLine($"{daTN[i]}");
            }
            Console.WriteLine();
            return iN;
        }



        /// <summary>
        /// Samples the cosine sum Σj Tj·cos(jθ) at θi = π(i + ½)/N and maps each θi to x_i = (1 +
        /// cos θi)·σ²/2, inside (0, σ²). It then solves the Vandermonde system Σj cj·x_i^j = sum_i
        /// for the N coefficients of a polynomial in x; the returned Cn are their negatives. With N
        /// = 2, θ is π/4 and 3π/4, and x is about 0.854σ² and 0.146σ².
        /// </summary>
        private static double[] daCalculateCN(int iNumIter, double dSigmaSquared, double[] daTN)
        {
            double[] daTheta = new double[iNumIter];
            double[] daX = new double[iNumIter];
            double[,] daaW = new double[iNumIter, iNumIter];
            double[,] daaA = new double[iNumIter, iNumIter];
            double[] daCN = new double[iNumIter];
            
            for(int i = 0; i < daTheta.Length; i++)
            {
                double dC = Math.PI * (0.5 + i) / iNumIter;
                daTheta[i] = dC;
                daX[i] = (1.0 + Math.Cos(dC)) * dSigmaSquared / 2.0;
            }
            
            for (int j = 0; j < daaA.GetLength(1); j++)
            {
                for (int k = 0; k < daTheta.Length; k++)
                {
                    // Row k of daaW turns the term vector into the cosine sum at angle θk.
                    daaW[k, j] = Math.Cos(j * daTheta[k]);
                }
                for (int i = 0; i < daX.Length; i++)
                {
                    daaA[i, j] = Math.Pow(daX[i], j);
                }
            }
            double[] daV = MathFunctions.daMultipyMatrixVector(ref daaW, ref daTN);
            // A null result, meaning no solution was found, becomes the exception below.
            double[] daC = MathFunctions.bSolveLinearSystem(ref daaA, ref daV);
            if (daC == null)
            {
                throw new ApplicationException("Matrix daaA was singular for some reason");
            }
            for(int i=0; i<daCN.Length; i++)
            {
                daCN[i] = -1.0 * daC[i];
            }
            Console.WriteLine();
            Console.WriteLine("Cn Coefficients:");
            for(int i=0; i<daCN.Length; i++)
            {
                Console.WriteLine($"{daCN[i]}");
            }
            Console.WriteLine();
            return daCN;
        }

 

        /// <summary>
        /// Builds the same kernel pager as oPGcalculate2DFFTofLSubN in one routine. The magnitudes
        /// take the 2π·dA scale after the square root, which gives the same values; then come the
        /// same quadrant swap and the interpolation. For each even column i of an ikySize × ikxSize
        /// pager, source column i/2 is written into columns i and i + 1. ikxSize must therefore be
        /// even and at most 2·ikySize; the caller owns the returned pager.
        /// </summary>
        public static CPG Old_oPGcalculate2DFFTofLSubN(int iN, double dA, int ikxSize, int ikySize, double dDx)
        {
             double[,] daaK = new double[ikySize, ikySize];
             double[] dakSq = new double[ikySize];
             double dOneHalfNx = ikySize / 2 + 1;
             double dNxDx = ikySize * dDx;
             double dScale = 2.0 * Math.PI * dA;
             int i, j;
             int iHalfkyWidth;
             double temp;
                 
             for (i = 0; i < ikySize; i++)
             {
                 dakSq[i] = Math.Pow(((i + 1) - dOneHalfNx) / dNxDx, 2.0);
             }
             for (i = 0; i < ikySize; i++)
             {
                 for (j = 0; j < ikySize; j++)
                 {
                     daaK[i, j] = dScale * Math.Sqrt(dakSq[i] + dakSq[j]);
                 }
             }

             iHalfkyWidth = ikySize / 2;
             for (i = 0; i < iHalfkyWidth; i++)
             {
                 for (j = 0; j < iHalfkyWidth; j++)
                 {
                     temp = daaK[i, j];
                     daaK[i, j] = daaK[i + iHalfkyWidth, j + iHalfkyWidth];
                     daaK[i + iHalfkyWidth, j + iHalfkyWidth]= temp;
                 }
                 for (int ii = iHalfkyWidth; ii < ikySize; ii++)
                 {
                     temp = daaK[i, ii];
                     daaK[i, ii] = daaK[i + iHalfkyWidth, ii - iHalfkyWidth];
                     daaK[i + iHalfkyWidth, ii - iHalfkyWidth]= temp;
                 }
             }
             ConstructTransformByInterpolation(iN, dA, ref daaK);

             CPG oPG = null;
             CVV oVV = null;
             try
             {
                 oVV = CVV.CreateExt(5, ikySize);
                 oVV.MakeMemBased();
                 // Rows ikySize by columns ikxSize, the same shape as the widened transform pager.
                 oPG = CPG.Create(ikySize, ikxSize, 5);
            
                 for (i = 0; i < ikxSize; i = i + 2)
                 {
                     for (j = 0; j < ikySize; j++)
                     {
                         oVV.SetReal(j, daaK[j, i / 2]);
                     }
                     oPG.WriteCol(i, 0, 0, oVV);
                     oPG.WriteCol(i + 1, 0, 0, oVV);
                 }

                 // Clearing oPG hands the pager to the caller, so the finally block disposes only
                 // the vector.
                 CPG oRetPG = oPG;
                 oPG = null;
                 return oRetPG;
             }
             finally
             {
                 if(oPG!=null)
                 {
                     oPG.Dispose();
                 }
                 if(oVV != null)
                 {
                     oVV.Dispose();
                 }
             }
        }

        /// <summary>
        /// Kernel value for column iN at dX. It rejects iN outside 1..10 and dX outside [0, 32],
        /// returns the table entry on an exact match (dX = 0 gives row 0), and otherwise evaluates
        /// the spline. The spline must have been built from the same column iN.
        /// </summary>
        private static double dCalculateGTilde(int iN, double dX, ref double[] daInterpolation)
        {
            //validate input parameters
            if (iN < 1 || iN > 10) //greater than max iterations
            {
                throw new ApplicationException("n is outside the permitted range somehow\r\nTODO maybe throw an illegal argument exception?");
            }

            if (dX < 0.0)
            {
                throw new ApplicationException("Somehow x is less than zero\r\nTODO maybe throw an illegal argument exception?");
            }

            if (dX > 32.0)
            {
                throw new ApplicationException("X is too large for the precalculated table (somehow)\r\nTODO maybe throw an illegal argument exception?");
            }

            //check for exact matches
            //this is linear search.
            for (int i=0; i<daaGtilde.GetLength(0); i++)
            {
                if (dX == daaGtilde[i, 0])
                {
                    return daaGtilde[i, iN];//it contains the val already
                }
            }

            return MathFunctions.dInterpolateSpline(ref daInterpolation, dX);
        }

        #endregion


        #region Annular Odds and Ends
        /// <summary>
        /// Near-field part. For every offset (r, s) in the square of half-width iAnnularSize except
        /// (0, 0), it adds a weighted copy of daaCalculateFofS. The weight is chosen by the
        /// offset's larger and smaller absolute components, so offsets that differ only by sign or
        /// by swapping r and s share a weight. The caller applies G, and the grid must be square.
        /// </summary>
        public static double[,] daaCalculateAnnular(ref double[,] daaTopo, ref double[,] daaDensity, int iAnnularSize, double dDx, double dAccuracy)
        {
            Trace.IndentLevel++;
            Trace.WriteLine(" --- daaCalculateAnnular:  Begin");


            int iDimension = daaTopo.GetLength(0);
            double[,] daaTM = new double[iDimension, iDimension];
            // The info line is set only when running interactively.
            if (CSYS.iInteractive() == 1)
            {
                CSYS.SetInfoLine($"Annular domain");
            }

            //zero everything out
            for (int i=0; i<iDimension; i++)
            {
                for (int j=0; j<iDimension; j++)
                {
                    daaTM[i,j] = 0.0;
                }
            }
            
            // Throws for sizes outside 2..7.
            double[] daWeight = daLoadWeightValues(iAnnularSize);
                               
            double[,] daaF = new double[iDimension, iDimension];
            for (int r=-(iAnnularSize); r<=(iAnnularSize); r++)
            {
                for(int s=-(iAnnularSize); s<=(iAnnularSize); s++)
                {
                    if(r != 0 || s != 0)
                    {
                        //calculate f(s)
                        int iColS = System.Math.Min(System.Math.Abs(r),System.Math.Abs(s));
                        int iRowS = System.Math.Max(System.Math.Abs(r),System.Math.Abs(s));
                        // Triangular index: with R = max(|r|, |s|) and C = min, the index is R(R +
                        // 1)/2 + C. For size 2, (1, 0) maps to 1, weight 0.571849; (2, 1) maps to
                        // 4 and (2, 2) to 5, both weight 0. The highest index, A(A + 1)/2 + A, is
                        // the last entry of a table of (A + 1)(A + 2)/2.
                        int iIndex = ((iRowS * (iRowS + 1)) / 2) + iColS;
                        
                        // Each call allocates and fills a new grid; there are (2A + 1)² − 1 calls,
                        // 24 for A = 2.
                        daaF = daaCalculateFofS(ref daaTopo, ref daaDensity, r, s, dDx);   
                        
                        for(int i=0; i<iDimension; i++) 
                        {
                            for(int j=0; j<iDimension; j++)
                            {
                                daaTM[i,j] += daWeight[iIndex] * daaF[i,j];
                            }
                        }
                    }
                }
            }
             
            //tweak the boundaries
            for(int k=0; k<iAnnularSize; k++)
            {
                // Cells within iAnnularSize of the edge have offsets that reach past the grid,
                // where daaCalculateFofS uses a shifted height of 0. Zeroing the outer
                // iAnnularSize rows and columns removes exactly those cells.
                for(int n=0; n<iDimension; n++)
                {
                    daaTM[k, n] = 0.0;
                }
                
                for(int r=0; r<iDimension; r++)
                {
                    daaTM[iDimension - 1 - k, r] = 0.0;
                }

                // Column passes skip the first and last iAnnularSize rows, which the row passes of
                // this loop clear.
                for(int i=iAnnularSize; i<iDimension - iAnnularSize; i++)
                {
                    daaTM[i, k] = 0.0;
                }
                
                for(int i=iAnnularSize; i<iDimension - iAnnularSize; i++)
                {
                    daaTM[i, iDimension - 1 - k] = 0.0;
                }
            }
            Trace.WriteLine(" --- daaCalculateAnnular:  Done");
            Trace.IndentLevel--;
            return daaTM;
        }
        
        /// <summary>
        /// Returns the weight table for the given size, read through the triangular index in
        /// daaCalculateAnnular. The table has (A + 1)(A + 2)/2 entries, and entry 0, the excluded
        /// zero offset, is 0. Any size outside 2..7 throws.
        /// </summary>
        private static double[] daLoadWeightValues(int iAnnularSize)
        {
            double[] daDefinedWeightValues = null;
            if( iAnnularSize == 2)
            {
                daDefinedWeightValues = new double[6];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.571849;
                daDefinedWeightValues[2] = 0.611374;
                daDefinedWeightValues[3] = 0.387573;
                daDefinedWeightValues[4] = 0.0;
                daDefinedWeightValues[5] = 0.0;
            }
            else if( iAnnularSize == 3)
            {
                daDefinedWeightValues = new double[10];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.525133;
                daDefinedWeightValues[2] = 0.618361;
                daDefinedWeightValues[3] = 0.580248;
                daDefinedWeightValues[4] = 0.478115;
                daDefinedWeightValues[5] = 0.231915;
                daDefinedWeightValues[6] = 0.229704;
                daDefinedWeightValues[7] = 0.0;
                daDefinedWeightValues[8] = 0.0;
                daDefinedWeightValues[9] = 0.0;
            }
            else if( iAnnularSize == 4)
            {
                daDefinedWeightValues = new double[15];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.478254;
                daDefinedWeightValues[2] = 0.602763;
                daDefinedWeightValues[3] = 0.58243;
                daDefinedWeightValues[4] = 0.493916;
                daDefinedWeightValues[5] = 0.378343;
                daDefinedWeightValues[6] = 0.355263;
                daDefinedWeightValues[7] = 0.356799;
                daDefinedWeightValues[8] = 0.249909;
                daDefinedWeightValues[9] = 0.0;
                daDefinedWeightValues[10] = 0.114087;
                daDefinedWeightValues[11] = 0.0;
                daDefinedWeightValues[12] = 0.0;
                daDefinedWeightValues[13] = 0.0;
                daDefinedWeightValues[14] = 0.0;
            }
            else if( iAnnularSize == 5)
            {
                daDefinedWeightValues = new double[21];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.469716;
                daDefinedWeightValues[2] = 0.586593;
                daDefinedWeightValues[3] = 0.568669;
                daDefinedWeightValues[4] = 0.456643;
                daDefinedWeightValues[5] = 0.353832;
                daDefinedWeightValues[6] = 0.374869;
                daDefinedWeightValues[7] = 0.364998;
                daDefinedWeightValues[8] = 0.303156;
                daDefinedWeightValues[9] = 0.23809;
                daDefinedWeightValues[10] = 0.20939;
                daDefinedWeightValues[11] = 0.232435;
                daDefinedWeightValues[12] = 0.228741;
                daDefinedWeightValues[13] = 0.105393;
                daDefinedWeightValues[14] = 0.0;
                daDefinedWeightValues[15] = 0.099289;
                daDefinedWeightValues[16] = 0.0;
                daDefinedWeightValues[17] = 0.0;
                daDefinedWeightValues[18] = 0.0;
                daDefinedWeightValues[19] = 0.0;
                daDefinedWeightValues[20] = 0.0;
            }
            else if( iAnnularSize == 6)
            {
                daDefinedWeightValues = new double[28];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.481662;
                daDefinedWeightValues[2] = 0.584365;
                daDefinedWeightValues[3] = 0.564512;
                daDefinedWeightValues[4] = 0.461185;
                daDefinedWeightValues[5] = 0.332607;
                daDefinedWeightValues[6] = 0.376581;
                daDefinedWeightValues[7] = 0.349197;
                daDefinedWeightValues[8] = 0.292504;
                daDefinedWeightValues[9] = 0.252885;
                daDefinedWeightValues[10] = 0.237795;
                daDefinedWeightValues[11] = 0.244955;
                daDefinedWeightValues[12] = 0.247826;
                daDefinedWeightValues[13] = 0.220268;
                daDefinedWeightValues[14] = 0.146059;
                daDefinedWeightValues[15] = 0.194096;
                daDefinedWeightValues[16] = 0.189138;
                daDefinedWeightValues[17] = 0.172657;
                daDefinedWeightValues[18] = 0.118143;
                daDefinedWeightValues[19] = 0.0;
                daDefinedWeightValues[20] = 0.0;
                daDefinedWeightValues[21] = 0.091675;
                daDefinedWeightValues[22] = 0.0;
                daDefinedWeightValues[23] = 0.0;
                daDefinedWeightValues[24] = 0.0;
                daDefinedWeightValues[25] = 0.0;
                daDefinedWeightValues[26] = 0.0;
                daDefinedWeightValues[27] = 0.0;
            }
            else if( iAnnularSize == 7)
            {
                daDefinedWeightValues = new double[36];
                daDefinedWeightValues[0] = 0.0;
                daDefinedWeightValues[1] = 0.478629;
                daDefinedWeightValues[2] = 0.587958;
                daDefinedWeightValues[3] = 0.566487;
                daDefinedWeightValues[4] = 0.46963;
                daDefinedWeightValues[5] = 0.349341;
                daDefinedWeightValues[6] = 0.35461;
                daDefinedWeightValues[7] = 0.347997;
                daDefinedWeightValues[8] = 0.288673;
                daDefinedWeightValues[9] = 0.227744;
                daDefinedWeightValues[10] = 0.231439;
                daDefinedWeightValues[11] = 0.229975;
                daDefinedWeightValues[12] = 0.23616;
                daDefinedWeightValues[13] = 0.222061;
                daDefinedWeightValues[14] = 0.185452;
                daDefinedWeightValues[15] = 0.225056;
                daDefinedWeightValues[16] = 0.210667;
                daDefinedWeightValues[17] = 0.188576;
                daDefinedWeightValues[18] = 0.187086;
                daDefinedWeightValues[19] = 0.154345;
                daDefinedWeightValues[20] = 0.0;
                daDefinedWeightValues[21] = 0.179064;
                daDefinedWeightValues[22] = 0.17656;
                daDefinedWeightValues[23] = 0.163876;
                daDefinedWeightValues[24] = 0.114587;
                daDefinedWeightValues[25] = 0.0;
                daDefinedWeightValues[26] = 0.0;
                daDefinedWeightValues[27] = 0.0;
                daDefinedWeightValues[28] = 0.058613;
                daDefinedWeightValues[29] = 0.0;
                daDefinedWeightValues[30] = 0.0;
                daDefinedWeightValues[31] = 0.0;
                daDefinedWeightValues[32] = 0.0;
                daDefinedWeightValues[33] = 0.0;
                daDefinedWeightValues[34] = 0.0;
                daDefinedWeightValues[35] = 0.0;
            }
            else
            {
                throw new ApplicationException("iAnnular size must be within the range [2,7]\r\nTODO maybe throw an illegal argument exception?");
            }
            return daDefinedWeightValues;
        }

        /// <summary>
        /// Shifted-height term for the offset (iRowS, iColS). daaY first holds h(i + iRowS, j +
        /// iColS), or 0 where that falls outside the grid. Each cell then becomes ρ·(1 − d/√(Δh² +
        /// d²))·dDx, with d = dDx·√(iRowS² + iColS²) and Δh the shifted height minus the local one.
        /// Example: dDx = 100, offset (1, 0), Δh = 100 gives d = 100 and √20000 ≈ 141.42, so the
        /// factor is ≈ 0.2929 and the value 29.29·ρ. Equal heights give 0.
        /// </summary>
        private static double[,] daaCalculateFofS(ref double[,] daaTopo, ref double[,] daaDensity, int iRowS, int iColS, double dDx)
        {
            int iDimension = daaTopo.GetLength(0);
            double[,] daaY = new double[iDimension, iDimension];
            for (int i=0; i<iDimension; i++)
            {
                for (int j=0; j<iDimension; j++)
                {
                    daaY[i, j] = 0.0;
                }
            }
            
            // The four branches bound l and m so that l, l − iRowS, m and m − iColS all stay in
            // range for the offset's signs. For example, iRowS = 1, iColS = −1 copies rows 1..D−1
            // and columns 0..D−2 into daaY[l − 1, m + 1].
            if (iRowS > 0)
            {
                if (iColS > 0)
                {
                    for(int l=iRowS; l<iDimension; l++)
                    {
                        for(int m=iColS; m<iDimension; m++)
                        {
                            daaY[l - iRowS, m - iColS] = daaTopo[l, m];
                        }
                    }
                }
                else
                {
                    for(int l=iRowS; l<iDimension; l++)
                    {
                        for(int m=0; m < iDimension + iColS; m++)
                        {
                            daaY[l - iRowS, m - iColS] = daaTopo[l, m];
                        }
                    }
                }
            }
            else
            {
                if(iColS > 0)
                {
                    for(int l=0; l < iDimension + iRowS; l++)
                    {
                        for(int m=iColS; m<iDimension; m++)
                        {
                            daaY[l - iRowS, m - iColS] = daaTopo[l, m];
                        }
                    }
                }
                else
                {
                    for(int l=0; l < iDimension + iRowS; l++)
                    {
                        for(int m=0; m < iDimension + iColS; m++)
                        {
                            daaY[l - iRowS, m - iColS] = daaTopo[l, m];
                        }
                    }
                }
            }
            double dDistanceSquared = Math.Pow((dDx * iColS), 2.0) + Math.Pow((dDx * iRowS), 2.0);
            double dDistance = Math.Sqrt(dDistanceSquared);
            
            for (int l = 0; l < iDimension; l++)
            {
                for (int m = 0; m < iDimension; m++)
                {
                    // Overwrites each shifted height with its term in place; only the same cell of
                    // daaY is read, so the order of cells does not matter.
                    daaY[l, m] = daaDensity[l, m] * (1.0 - dDistance / Math.Sqrt(Math.Pow((daaY[l, m] - daaTopo[l, m]), 2.0) + dDistanceSquared)) * dDx;
                }
            }
            return daaY;
        }
#endregion

#region Interior Routines

        /// <summary>
        /// Interior part from a 3 × 3 stencil at every cell except the outer ring, which stays 0.
        /// First and second height differences feed a polynomial with the constants below, scaled
        /// by π·dDx·ρ, and the caller applies G. The slope check only adds log output; its result
        /// leaves the calculation unchanged.
        /// </summary>
        public static double[,] daaCalculateInterior(ref double[,] daaTopo, ref double[,] daaDensity, double dDx)
        {
            Trace.WriteLine($"**** CalculateInterior");
            Trace.WriteLine($"Dx = {dDx}");

            double dCellSizeSquared = dDx * dDx;
            const double dConstC1 = 0.4849;
            const double dConstC2 = -0.2071;
            
            if (CSYS.iInteractive() == 1)
            {
                CSYS.SetInfoLine($"Interior domain");
            }
            
            Trace.WriteLine($"***Interior domain");
            if(!bGradientIsLessThanUnity(ref daaTopo, dDx))
            {
                Trace.WriteLine($"Gradients greater than unity, default cooeficients overridden");
            }
            Trace.WriteLine($"Cooeficients c1: {dConstC1} c2: {dConstC2} dSigSq: {dSigSq}");

            // dHalfOverCellSize is 1/(2·dDx) and dScaleConstant is 1/(2·dDx²); for dDx = 100 these
            // are 0.005 and 5e-5.
            double dHalfOverCellSize = 1.0 / (2.0 * dDx);
            double dScaleConstant = dHalfOverCellSize / dDx;
            int iInteriorWidth = daaTopo.GetLength(0) - 2;
            
            double[,] daaGamma = new double[iInteriorWidth + 2, iInteriorWidth + 2];
            for (int r=0; r<(iInteriorWidth + 2); r++)
            {
                for (int c=0; c<(iInteriorWidth + 2); c++)
                {
                    daaGamma[r,c] = 0.0;
                }
            }

            double dDzdx, dDzdy, dD2DxDy, dD2Dx2, dD2Dy2;
            double dDZdx2 = 0.0;
            double dDZdy2 = 0.0;
            double dAlpha;
            double dSumSquares;
            double dProdDerivs;

            for (int r=0; r<iInteriorWidth; r++)
            {
                for (int c=0; c<iInteriorWidth; c++)
                {
                    // Centred differences around (r + 1, c + 1). dDzdy takes the row above minus
                    // the row below, so y grows toward lower row indices. The cross term carries a
                    // further 0.5, giving 1/(4·dDx²) in all, and the second differences use
                    // 1/(2·dDx²).
                    dDzdx = dHalfOverCellSize * (daaTopo[r + 1, c + 2] - daaTopo[r + 1, c]);
                    dDzdy = dHalfOverCellSize * (daaTopo[r, c + 1] - daaTopo[r + 2, c + 1]);
                    dD2DxDy = dScaleConstant * 0.5 * (daaTopo[r, c + 2] - daaTopo[r, c] + daaTopo[r + 2, c] - daaTopo[r + 2, c + 2]);
                    dD2Dx2 = dScaleConstant * (daaTopo[r + 1, c + 2] + daaTopo[r + 1, c] - 2.0 * daaTopo[r + 1, c + 1]);
                    dD2Dy2 = dScaleConstant * (daaTopo[r, c + 1] + daaTopo[r + 2, c + 1] - 2.0 * daaTopo[r + 1, c + 1]);

                    // From here the variables are squared in place: dDzdx and dDzdy become the
                    // squared first differences, dD2DxDy the squared cross term, and dDZdx2 and
                    // dDZdy2 the squared second differences. dAlpha keeps the product of both
                    // first differences and the cross term, taken before any squaring.
                    dAlpha = dDzdx;
                    dAlpha *= dDzdy;
                    dAlpha *= dD2DxDy;
                    dDzdx *= dDzdx;
                    dDzdy *= dDzdy;
                    dD2DxDy *= dD2DxDy;
                    dDZdx2 = dD2Dx2 * dD2Dx2;
                    dDZdy2 = dD2Dy2 * dD2Dy2;
                    
                    dSumSquares = dDzdx + dDzdy;
                    // dProdDerivs is the squared cross term plus the squared sum of the second
                    // differences; dPlus combines squared first and second differences with
                    // dAlpha.
                    dProdDerivs = dD2DxDy + (dD2Dx2 + dD2Dy2) * (dD2Dx2 + dD2Dy2);
                    double dPlus = dDzdx * dDZdx2 + dDzdy * dDZdy2 + dAlpha * (dD2Dx2 + dD2Dy2);
                    daaGamma[r+1, c+1] = dConstC1 * (dSumSquares + 0.08333 * dCellSizeSquared * (dD2DxDy + 3.0 * (dDZdx2 + dDZdy2) + 2.0 * dD2Dx2 * dD2Dy2));
                    daaGamma[r+1, c+1] += 0.25 * dConstC2 * ((3.0 * dSumSquares * dSumSquares) + dCellSizeSquared * (dSumSquares * dProdDerivs + 4.0 * dPlus));
                    // Applied after both terms, so ρ and dDx scale the whole cell value; for
                    // example, dDx = 100 and ρ = 2670 multiply it by π × 100 × 2670 ≈ 8.388e5.
                    daaGamma[r+1, c+1] *= (Math.PI * dDx * daaDensity[r + 1, c + 1]);
                }
            }
            return daaGamma;
        }

        /// <summary>
        /// Returns false at the first of the eight surrounding cells whose height differs from the
        /// centre by at least dDx (for example 100 over a cell of 100), after printing a warning
        /// and the position. Diagonal neighbours are divided by dDx as well. The grid must be
        /// square.
        /// </summary>
        private static bool bGradientIsLessThanUnity(ref double[,] daaTopo, double dDx)
        {
            Trace.WriteLine($"**** bGradientIsLessThanUnity");
            Trace.WriteLine($"Dimensions {daaTopo.GetLength(0)} x {daaTopo.GetLength(1)}, Dx = {dDx}");
            int iRowWidth = daaTopo.GetLength(0);
            for(int c=0; c<iRowWidth; c++)
            {
                for(int r=0; r<iRowWidth; r++)
                {
                    for (int i=-1; i<2; i++)
                    {
                        for(int k=-1; k<2; k++)
                        {
                            if(i != 0 || k != 0)
                            {
                                int x = c + k;
                                int y = r + i;
                                if(x >= 0 && y >=0 && x < iRowWidth && y < iRowWidth)
                                {
                                    if(Math.Abs(daaTopo[y, x] - daaTopo[r, c])/dDx >= 1.0)
                                    {
                                        Console.WriteLine();
                                        Console.WriteLine("WARNING: The slope of the topography exceeds unity. This program is not designed for such steep slope and error will be slightly greater than usual.");
                                        Trace.WriteLine($"WARNING: The slope of the topography exceeds unity. This program is not designed for such steep slope and error will be slightly greater than usual.");
                                        Trace.WriteLine($"At ({y},{x})");
                                        return false;
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }
            return true;
        }
#endregion
        
        /// <summary>
        /// Shows the four domain settings in a modal dialog, which blocks until it is closed.
        /// </summary>
        public void ShowInMessageBox()
        {
            System.Windows.Forms.MessageBox.Show("iAnnularSize: " + this.iAnnularSize + System.Environment.NewLine + 
                                                 "dAccuracy:    " + this.dAccuracy + System.Environment.NewLine + 
                                                 "dA:           " + this.dA + System.Environment.NewLine + 
                                                 "dCellSize:    " + this.dCellSize + System.Environment.NewLine);
        }

        /// <summary>
        /// Clamps iAnnularSize to 2..7, the sizes that have weight tables, and derives dA from it;
        /// for example, 9 with dCellSize 100 becomes 7 and dA 700. At 7 the largest wavenumber
        /// magnitude, √2·π·7 ≈ 31.1, stays below the kernel table's limit of 32, whereas 8 would
        /// give about 35.5 and make dCalculateGTilde throw.
        /// </summary>
        public void SetDomainParameters()
        {
            if(this.iAnnularSize < 2) 
            {
                this.iAnnularSize = 2;
            }
            else if(this.iAnnularSize > 7) 
            {
                this.iAnnularSize = 7;
            }
            this.dA = this.iAnnularSize * this.dCellSize;
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Copies a pager row by row through one reused vector; element [i, j] is row i, column j.
        /// </summary>
        public static double[,] daaCPGToArray(CPG oPG)
        {
            int iNR = oPG.iNRows();
            int iNC = oPG.iNCols();
            double[,] daaRetVal = new double[iNR, iNC];

            using(CVV oVV = CVV.CreateExt(5, iNC))
            {
                for(int i=0; i<iNR; i++)
                {
                    oPG.ReadRow(i, 0, 0, oVV);

                    for(int j=0; j<iNC; j++)
                    {
                        daaRetVal[i, j] = oVV.rGetReal(j);
                    }
                }
            }
            return daaRetVal;
        }

        /// <summary>
        /// Creates a new pager with the array's shape and fills it row by row; the caller must
        /// dispose it.
        /// </summary>
        public static CPG oPGArrayToCPG(ref double[,] daa)
        {
            int iR = daa.GetLength(0);
            int iC = daa.GetLength(1);
            CPG oPG = null;
            CVV oVV = null;

            try
            {
                oPG = CPG.Create(iR, iC, 5);
                oVV = CVV.CreateExt(5, iC);

                for (int i=0; i<iR; i++)
                {
                    for (int j=0; j<iC; j++)
                    {
                        oVV.SetReal(j, daa[i, j]);
                    }
                    oPG.WriteRow(i, 0, 0, oVV);
                }

                // Clearing oPG hands the pager to the caller. The finally block then disposes only
                // the vector, or the pager as well if an exception was thrown before this point.
                CPG oRetPG = oPG;
                oPG = null;
                return oRetPG;
            }
            finally
            {
                if(oPG!=null)
                {
                    oPG.Dispose();
                }
                if(oVV != null)
                {
                    oVV.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the pager as comma-separated text, one line per row ending in \r\n, with no comma
        /// after the last value.
        /// </summary>
        private static void writePager(CPG oPG, string strFilename)
        {
            CVV oVV = null;
            StreamWriter oSW = null;
            try
            {
                oVV = CVV.CreateExt(5, oPG.iNCols());
                oSW = new StreamWriter(strFilename);
                for (int i = 0; i < oPG.iNRows(); i++)
                {
                    oPG.ReadRow(i, 0, 0, oVV);
                    for (int j = 0; j < oPG.iNCols() - 1; j++)
                    {
                        oSW.Write(oVV.rGetReal(j));
                        oSW.Write(",");
                    }
                    oSW.Write(oVV.rGetReal(oPG.iNCols() - 1));
                    oSW.Write("\r\n");
                }
            }
            finally
            {
                if(oVV != null)
                {
                    oVV.Dispose();
                }
                if(oSW != null)
                {
                    oSW.Dispose();
                }
            }
        }

        /// <summary>
        /// Same text layout as writePager, written straight from the array.
        /// </summary>
        private static void writeArray(ref double[,] daa, string strFilename)
        {
            StreamWriter oSW = null;
            try
            {
                oSW = new StreamWriter(strFilename);
                for (int i = 0; i < daa.GetLength(0); i++)
                {
                    for (int j = 0; j < daa.GetLength(1) - 1; j++)
                    {
                        oSW.Write(daa[i, j]);
                        oSW.Write(",");
                    }
                    oSW.Write(daa[i, daa.GetLength(1) - 1]);
                    oSW.Write("\r\n");
                }
            }
            finally
            {
                if(oSW != null)
                {
                    oSW.Dispose();
                }
            }
        }


#endregion

        #region Testing and Debugging Stuff
        /// <summary>
        /// Fills a 4 × 4 pager with fixed values, widens it by two columns and runs the forward
        /// transform. Nothing is returned or written, so it only exercises the call sequence the
        /// exterior steps use.
        /// </summary>
        private static void testFFT()
        {
            CPG oPG = null;
            CVV oVV = null;
            try
            {
                oPG = CPG.Create(4, 4, 5);
                oVV = CVV.CreateExt(5, 4);

                oVV.MakeMemBased();
            
                oVV.SetReal(0, 277.0);
                oVV.SetReal(1, 695.0);
                oVV.SetReal(2, 439.0);
                oVV.SetReal(3, 187.0);
                oPG.WriteRow(0, 0, 0, oVV);

                oVV.SetReal(0, 46.0);
                oVV.SetReal(1, 317.0);
                oVV.SetReal(2, 382.0);
                oVV.SetReal(3, 490.0);
                oPG.WriteRow(1, 0, 0, oVV);

                oVV.SetReal(0, 97.0);
                oVV.SetReal(1, 950.0);
                oVV.SetReal(2, 766.0);
                oVV.SetReal(3, 446.0);
                oPG.WriteRow(2, 0, 0, oVV);

                oVV.SetReal(0, 823.0);
                oVV.SetReal(1, 34.0);
                oVV.SetReal(2, 795.0);
                oVV.SetReal(3, 646.0);
                oPG.WriteRow(3, 0, 0, oVV);

                oPG.ReAllocate(oPG.iNRows(), oPG.iNCols() + 2);
                CFFT2.TransPG(oPG, 0);
            }
            finally
            {
                if(oPG != null)
                {
                    oPG.Dispose();
                }
                if(oVV != null)
                {
                    oVV.Dispose();
                }
            }
        }

        /// <summary>
        /// True when every element exactly equals the first element of row 0; the first row is
        /// checked from column 1 and the other rows from column 0.
        /// </summary>
        private static bool bPagerIsFlat(CPG oPG)
        {
            CVV oVV = null;
            try
            {
                oVV = CVV.CreateExt(5, oPG.iNCols());
                oVV.MakeMemBased();
                oPG.ReadRow(0, 0, 0, oVV);
                double temp = oVV.rGetReal(0);
                for(int i=1; i<oVV.iLength(); i++)
                {
                    if(temp != oVV.rGetReal(i))
                    {
                        return false;
                    }
                }


                for(int i=1; i<oPG.iNRows(); i++)
                {
                    oPG.ReadRow(i, 0, 0, oVV);
                    for(int j=0; j<oVV.iLength(); j++)
                    {
                        if(temp != oVV.rGetReal(j))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                if(oVV != null)
                {
                    oVV.Dispose();
                }
            }
        }

        /// <summary>
        /// Exact element-by-element equality after a shape check; a NaN anywhere makes the pagers
        /// differ, since NaN never equals itself.
        /// </summary>
        private static bool bPagersAreIdentical(CPG oPG1, CPG oPG2)
        {
            if(oPG1.iNCols() != oPG2.iNCols() || oPG1.iNRows() != oPG2.iNRows())
            {
                return false;
            }
            CVV oVV1 = null;
            CVV oVV2 = null;

            try
            {
                oVV1 = CVV.CreateExt(5, oPG1.iNCols());
                oVV1.MakeMemBased();
                oVV2 = CVV.CreateExt(5, oPG2.iNCols());
                oVV2.MakeMemBased();
                for(int i=0; i<oPG1.iNRows(); i++)
                {
                    oPG1.ReadRow(i, 0, 0, oVV1);
                    oPG2.ReadRow(i, 0, 0, oVV2);
                    for(int j=0; j<oVV1.iLength(); j++)
                    {
                        if(oVV1.rGetReal(j) != oVV2.rGetReal(j))
                        {
                            return false;
                        }
                    }
                }
            }
            finally
            {
                if(oVV1 != null)
                {
                    oVV1.Dispose();
                }
                if(oVV2 != null)
                {
                    oVV2.Dispose();
                }
            }
            return true;
        }
        #endregion

        #region Main
        /// <summary>
        /// PaperII &lt;topography grid&gt; &lt;density grid&gt; &lt;output grid&gt;: the gravity of the
        /// topography, saved on the topography's grid. Returns 0 on success, 1 otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                PrintUsage();
                return 1;
            }
            PaperII oPaperII = new PaperII();
            GridExpandAndFill oEF = oPaperII.SurfaceExpFill;
            CPG oPGTopo = GridIO.PagerFromGridfile(args[0]);
            CPG oPGDensity = GridIO.PagerFromGridfile(args[1]);
            CPG oPGGravity;
            double dDx, dDy;
            // dDy is read but only dDx is passed on, so cells are treated as square.
            GridIO.CellSizeFromGridfile(args[0], out dDx, out dDy);
            // Passes through the default fill settings of a fresh object's SurfaceExpFill; the
            // domain size and accuracy are fixed inside bCalculateSingleLayerGravity.
            if (!oPaperII.bCalculateSingleLayerGravity(ref oPGTopo, ref oPGDensity, out oPGGravity, dDx, oEF.dPercentExpansion,
                    oEF.iRollOffMethod, oEF.dRollBase, oEF.iRollDist, oEF.iMxf, oEF.iMxp, oEF.dAmpLmt, oEF.dEdgeLmt,
                    oEF.iEdgeWidth, oEF.iNPass, oEF.strRefFil))
            {
                return 1;
            }
            GridIO.PagerToGridfile(oPGGravity, args[0], args[2]);
            return 0;
        }

        public static void PrintUsage()
        {
            Console.WriteLine("PaperII command line usage:");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("\tPaperII <topography grid> <density grid> <output grid>");
            Console.WriteLine();
        }

        /// <summary>
        /// Builds one message from the whole InnerException chain, outermost first, and adds the
        /// outermost stack trace, or "Unknown" if it has none. The message goes to standard error,
        /// and the method then waits for a key press, so an unattended run stops here until input
        /// arrives.
        /// </summary>
        public static void DisplayException(Exception oEcaught)
        {
            Exception oThisE = oEcaught;
            string strExceptionMessage = "\r\nThe following error(s) occurred:";
            while (oThisE != null)
            {
                strExceptionMessage = strExceptionMessage + "\r\n" + oThisE.Message;
                oThisE = oThisE.InnerException;
            }
            strExceptionMessage +=  "\r\n\r\nAt:\r\n";
            if (oEcaught != null)
            {
                if (oEcaught.StackTrace != null)
                {
                    strExceptionMessage += oEcaught.StackTrace;
                }
                else
                {
                    strExceptionMessage += "Unknown";
                }
            }
            else
            {
                strExceptionMessage += "Null Exception";
            }

            strExceptionMessage = strExceptionMessage + "\r\n\r\n";
            Console.Error.Write(strExceptionMessage);
            Console.WriteLine();
            Console.WriteLine("Press any key to exit");
            Console.ReadKey(true);
        }

        #endregion
    }
}
