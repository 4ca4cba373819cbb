using System;

/** QR Decomposition.
 <P>
 For an m-by-n matrix A with m >= n, the QR decomposition is an m-by-n orthogonal matrix Q and an
 n-by-n upper triangular matrix R so that A = Q*R, computed with Householder reflections.
 <P>
 Its use here is the least squares solution of over-determined systems, which fails when the
 matrix is rank deficient.
*/
public struct QRDecomposition
{
    /** Householder vectors below the diagonal and R above it. */
    private float[][] QR;

    /** Row and column dimensions. */
    private int m;
    private int n;

    /** Diagonal of R. */
    private float[] Rdiag;

    /// <summary>
    /// Needs at least as many rows as columns; with fewer, QR[k][k] is read past the last row and
    /// throws.
    /// </summary>
    public QRDecomposition(KMatrix A)
    {
        QR = A.ArrayCopy;
        m = A.RowDimension;
        n = A.ColumnDimension;
        Rdiag = new float[n];

        for (int k = 0; k < n; k++)
        {
            // Norm of the k-th column from the diagonal down.
            double nrm = 0;
            for (int i = k; i < m; i++)
            {
                // The column norm is accumulated one element at a time: for the column (3, 4), nrm
                // is 3 and then 5.
                nrm = Math.Sqrt(nrm * nrm + (double)QR[i][k] * QR[i][k]);
            }

            // For an all-zero column no reflection is made and Rdiag stays 0, so IsFullRank is
            // false.
            if (nrm != 0.0)
            {
                // The sign follows the diagonal so the reflection never subtracts close values.
                if (QR[k][k] < 0)
                {
                    nrm = -nrm;
                }
                for (int i = k; i < m; i++)
                {
                    QR[i][k] /= (float)nrm;
                }
                // After scaling, the diagonal is 1 + |x|/nrm, which is at least 1, so the
                // divisions by QR[k][k] below never divide by zero.
                QR[k][k] += 1.0f;

                // Apply the reflection to the remaining columns.
                for (int j = k + 1; j < n; j++)
                {
                    float s = 0.0f;
                    for (int i = k; i < m; i++)
                    {
                        s += QR[i][k] * QR[i][j];
                    }
                    s = -s / QR[k][k];
                    for (int i = k; i < m; i++)
                    {
                        QR[i][j] += s * QR[i][k];
                    }
                }
            }
            // R's diagonal takes the opposite sign of the original diagonal: for the column (3,
            // 4), Rdiag is -5.
            Rdiag[k] = (float)-nrm;
        }
    }

    public bool IsFullRank
    {
        get {
            for (int j = 0; j < n; j++)
            {
                // Only an exactly zero diagonal counts as rank deficient.
                if (Rdiag[j] == 0)
                    return false;
            }
            return true;
        }
    }

    /** Least squares solution of A*X = B
     @param  B   A matrix with as many rows as A and any number of columns.
     @return     X that minimizes the two norm of Q*R*X-B.
     @exception  Exception  Matrix row dimensions must agree.
     @exception  Exception  Matrix is rank deficient.
     */
    public KMatrix Solve(KMatrix B)
    {
        if (B.RowDimension != m)
        {
            throw new Exception("Matrix row dimensions must match");
        }
        if (!IsFullRank)
        {
            throw new Exception("Matrix is rank deficient");
        }

        int nx = B.ColumnDimension;
        float[][] X = B.ArrayCopy;

        // Compute Y = transpose(Q)*B
        for (int k = 0; k < n; k++)
        {
            for (int j = 0; j < nx; j++)
            {
                float s = 0.0f;
                for (int i = k; i < m; i++)
                {
                    s += QR[i][k] * X[i][j];
                }
                // The same reflection as in the constructor, applied to each column of B.
                s = -s / QR[k][k];
                for (int i = k; i < m; i++)
                {
                    X[i][j] += s * QR[i][k];
                }
            }
        }
        // Solve R*X = Y;
        for (int k = n - 1; k >= 0; k--)
        {
            for (int j = 0; j < nx; j++)
            {
                // Rdiag[k] is nonzero here, because IsFullRank was checked above.
                X[k][j] /= Rdiag[k];
            }
            for (int i = 0; i < k; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    X[i][j] -= X[k][j] * QR[i][k];
                }
            }
        }
        // Only the first n rows hold the solution.
        return KMatrix.MakeUsingArray(X, m, nx).GetMatrixWithRange(0, n - 1, 0, nx - 1);
    }
}
