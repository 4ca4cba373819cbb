using UnityEngine;
using System;

/**
 * <p>Matrix of single precision floating point numbers stored as a jagged array.</p>
 *
 * <p>Provides access to matrix elements and submatrices, and computes the solution of
 * simultaneous linear equations and the inverse of a matrix. Square systems are solved
 * with an LU decomposition, other systems with a QR decomposition.</p>
 */
public struct KMatrix
{
	/// <summary>
	/// Rows are separate arrays, so a row can be swapped or replaced by reference without copying
	/// its elements.
	/// </summary>
	public float[][] A;
	public int m;
	public int n;

    /** Construct an m-by-n matrix of zeros. 
   @param m    Number of rows.
   @param n    Number of colums.
   */

    public KMatrix(int m, int n)
    {
        this.m = m;
        this.n = n;
        // Every row gets its own array, so writing to one row never changes another.
        A = new float[m][];
        for (int i = 0; i < m; i++)
        {
            A[i] = new float[n];
            for (int j = 0; j < n; j++)
            {
                A[i][j] = 0;
            }
        }
    }

   /** Construct an m-by-n identity matrix.
   @param m    Number of rows.
   @param n    Number of colums.
   */

   public static KMatrix Identity(int m, int n)
   {
        KMatrix B = new KMatrix(m, n);
        float[][] arr = B.Array;
        for (int i = 0; i < m; i++)
        {
            for (int j = 0; j < n; j++)
            {
                // For a non-square size only the leading diagonal gets ones; for example a 2-by-3
                // identity has ones at (0,0) and (1,1).
                arr[i][j] = i == j ? 1 : 0;
            }
        }
        return B;
   }

   public static KMatrix MakeUsingArray(float[][] A, int m, int n)
   {
        // The given array is kept by reference, not copied, so later writes through either side
        // are seen by both; m and n must match its shape.
        return new KMatrix(m, n) { Array = A };
   }

   /** Get row dimension.
   @return     m, the number of rows.
   */

   public int RowDimension { get { return m; } }

   /** Get column dimension.
   @return     n, the number of columns.
   */

   public int ColumnDimension { get { return n; } }

    /** Access the internal two-dimensional array.
   @return     Pointer to the two-dimensional array of matrix elements.
   */

    public float[][] Array { get { return A; } set { A = value; } }


    /** Make a deep copy of the two-dimensional array
   */

    public float[][] ArrayCopy
    {
        get
        {
            // LUDecomposition relies on this copy so that factoring never overwrites the source
            // matrix.
            float[][] C = new float[m][];
            for (int i = 0; i < m; i++)
            {
                C[i] = new float[n];
                for (int j = 0; j < n; j++)
                {
                    C[i][j] = A[i][j];
                }
            }
            return C;
        }
    }

   /** Get a single element.
   @param i    Row index.
   @param j    Column index.
   @return     A(i,j)
   */

   public float Get(int i, int j)
   {
      return A[i][j];
   }

   /** Set a single element.
   @param i    Row index.
   @param j    Column index.
   @param s    A(i,j).
   */

   public void Set(int i, int j, float s)
   {
      A[i][j] = s;
   }

    /** Get a submatrix.
   @param r    Array of row indices.
   @param j0   Initial column index
   @param j1   Final column index
   @return     A(r(:),j0:j1)
   */

    public KMatrix GetMatrixWithRowIndexColumnRange(int[] r, int j0, int j1)
    {
        // Rows come out in the order given by r, so passing a pivot vector gives the row-permuted
        // matrix B(piv,:).
        KMatrix X = new KMatrix(r.Length, j1 - j0 + 1);
        float[][] B = X.Array;
        for (int i = 0; i < r.Length; i++)
        {
            for (int j = j0; j <= j1; j++)
            {
                // j1 is inclusive; for example j0 = 0 and j1 = 2 copies three columns.
                B[i][j - j0] = A[r[i]][j];
            }
        }
        return X;
    }

   /** Get a submatrix.
   @param i0   Initial row index
   @param i1   Final row index
   @param j0   Initial column index
   @param j1   Final column index
   @return     A(i0:i1,j0:j1)
   */

   public KMatrix GetMatrixWithRange(int i0, int i1, int j0, int j1)
   {
        // Both ranges are inclusive, so i0 = i1 yields a single row.
        var dim = new KMatrix(i1 - i0 + 1, j1 - j0 + 1);
        float[][] B = dim.Array;
        for (int i = i0; i <= i1; i++)
        {
            for (int j = j0; j <= j1; j++)
            {
                B[i - i0][j - j0] = A[i][j];
            }
        }
        return dim;
   }

   /** Matrix inverse or pseudoinverse
   @return     inverse(A) if A is square, pseudoinverse otherwise.
   */

   public KMatrix Inverse()
   {
      // Solving against an m-by-m identity gives one result column per unit vector, which together
      // form the inverse.
      return Solve(KMatrix.Identity(m,m));
   }

   /** Solve A*X = B
   @param B    right hand side
   @return     solution if A is square, least squares solution otherwise
   */

   public KMatrix Solve(KMatrix B)
   {
      // A non-square matrix is passed to QRDecomposition, so the result is a least squares
      // solution rather than an exact one.
      return (m == n ? (new LUDecomposition(this)).Solve(B) : (new QRDecomposition(this)).Solve(B));
   }
}
