using UnityEngine;
using System;

/** LU Decomposition.
 <P>
 For an m-by-n matrix A with m >= n, the LU decomposition is an m-by-n
 unit lower triangular matrix L, an n-by-n upper triangular matrix U,
 and a permutation vector piv of length m so that A(piv,:) = L*U.
 If m < n, then L is m-by-m and U is m-by-n.
 <P>
 The LU decomposition with pivoting always exists, even if the matrix is
 singular, so the constructor will never fail.  The primary use of the
 LU decomposition is in the solution of square systems of simultaneous
 linear equations.  This will fail if IsNonSingular returns false.
*/
public struct LUDecomposition
{
	/* ------------------------
	   Class variables
	 * ------------------------ */

	 /** Array for internal storage of decomposition.
    @serial internal array storage.
    */
	private float[][] LU;

   /** Row and column dimensions, and pivot sign.
    @serial column dimension.
    @serial row dimension.
    @serial pivot sign.
    */
    private int m;
    private int n;
    private int pivSign;

   /** Internal storage of pivot vector.
   @serial pivot vector.
   */
   private int[] piv;

    /* ------------------------
       Constructor
     * ------------------------ */

    /** LU Decomposition
     @param  A   Rectangular matrix
     @return     Structure to access L, U and piv.
     */

    public LUDecomposition(KMatrix A)
    {
        // Use a "left-looking", dot-product, Crout/Doolittle algorithm.

        LU = A.ArrayCopy;
        // The pivot vector starts as the identity permutation and records every row swap, so Solve
        // can reorder B to match.
        m = A.RowDimension;
        n = A.ColumnDimension;
        int i = 0, j = 0, p = 0;
        piv = new int[m];
        for (i = 0; i < m; i++)
        {
            piv[i] = i;
        }
        // pivSign flips on each row swap, so it ends as +1 for an even number of swaps and -1 for
        // an odd number.
        pivSign = 1;
        float[] LUrowi = new float[n]; float[] LUcolj = new float[m];

        // Outer loop.

        for (j = 0; j < n; j++)
        {

            // Make a copy of the j-th column to localize references.

            for (i = 0; i < m; i++)
            {
                LUcolj[i] = LU[i][j];
            }

            // Apply previous transformations.

            for (i = 0; i < m; i++)
            {
                // This takes a reference to the row, so writes to LUrowi go straight into LU.
                LUrowi = LU[i];

                // Most of the time is spent in the following dot product.

                int kmax = Math.Min(i, j);
                float s = 0.0f;
                for (p = 0; p < kmax; p++)
                {
                    s += LUrowi[p] * LUcolj[p];
                }
                LUcolj[i] -= s;
                LUrowi[j] = LUcolj[i];
                LU[i] = LUrowi;
            }

            // Find pivot and exchange if necessary.

            p = j;
            // The largest magnitude from the diagonal down is chosen, which keeps multipliers at
            // or below 1 and limits rounding growth.
            for (i = j + 1; i < m; i++)
            {
                if (Math.Abs(LUcolj[i]) > Math.Abs(LUcolj[p]))
                {
                    p = i;
                }
            }
            if (p != j)
            {
                for (int k = 0; k < n; k++)
                {
                    // Whole rows are swapped, including the L part already computed, so L stays
                    // consistent with piv.
                    float t = LU[p][k]; LU[p][k] = LU[j][k]; LU[j][k] = t;
                }
                int l = piv[p]; piv[p] = piv[j]; piv[j] = l;
                pivSign = -pivSign;
            }

            // Compute multipliers.

            if (j < m && LU[j][j] != 0.0f)
            {
                for (i = j + 1; i < m; i++)
                {
                    LU[i][j] /= LU[j][j];
                }
            }
        }
    }

    public bool IsNonSingular
    {
        get {
            // This reads LU[j][j] for every column j < n, so it assumes m >= n.
            for (int j = 0; j < n; j++)
            {
                // This is an exact float comparison, so a nearly singular matrix still counts as
                // non-singular and gives very large values.
                if (LU[j][j] == 0)
                return false;
            }
            return true;
        }
    }

    /** Solve A*X = B
     @param  B   A matrix with as many rows as A and any number of columns.
     @return     X so that L*U*X = B(piv,:)
     @exception  Exception  Matrix row dimensions must agree.
     @exception  Exception  Matrix is singular.
     */
    public KMatrix Solve(KMatrix B)
    {
        int i = 0, j = 0, k = 0;
        if (B.RowDimension != m)
        {
            throw new Exception("Matrix row dimensions must match");
        }
        if (!IsNonSingular)
        {
            throw new Exception("Matrix is singular");
        }

        // Copy right hand side with pivoting
        int nx = B.ColumnDimension;
        // B is reordered by piv first, because the factors describe the row-swapped matrix
        // A(piv,:).
        KMatrix X = B.GetMatrixWithRowIndexColumnRange(piv, 0, nx - 1);
        float[][] AX = X.Array;

        // Solve L*Y = B(piv,:)
        for (j = 0; j < n; j++)
        {
            // L has a unit diagonal that is not stored, so forward substitution needs no division.
            for (i = j + 1; i < n; i++)
            {
                for (k = 0; k < nx; k++)
                {
                    AX[i][k] -= AX[j][k] * LU[i][j];
                }
            }
        }
        // Solve U*X = Y;
        for (j = n - 1; j >= 0; j--)
        {
            for (k = 0; k < nx; k++)
            {
                // Dividing here finishes row j before its value is subtracted from the rows above
                // it.
                AX[j][k] /= LU[j][j];
            }
            for (i = 0; i < j; i++)
            {
                for (k = 0; k < nx; k++)
                {
                    AX[i][k] -= AX[j][k] * LU[i][j];
                }
            }
        }
        return X;
    }
}
