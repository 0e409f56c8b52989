/*
 * Walks a two-dimensional array indexed [x, y], where x is the column and y the row. Each visited
 * cell goes to the caller's IteratorFunction together with its coordinates and an optional
 * parameter array. The ignoreCondition predicate decides which cells are skipped, and
 * IgnoreNothing, IgnoreNull and IgnoreDefault are ready-made choices. The short ScanRow and
 * ScanColumn overloads fill in defaults and pass down to the full versions, which check both ends
 * with CheckIndexOutOfRange before looping. CrossScan joins four such line scans into a
 * plus-shaped walk outward from one cell, and every walk stops when the callback returns false.
 */
using System;

/// <summary>
/// Simple 2D table(x, y) helper.
/// The origin [0,0] of the table is located on the bottom left.
/// </summary>
/// <typeparam name="T">The type of generic data structure in the table.</typeparam>
public static class TableHelper<T>
{
    /// <summary>
    /// Iterator callback.
    /// </summary>
    /// <param name="item">generalized data element in the entry.</param>
    /// <param name="x">x index on the table.</param>
    /// <param name="y">y index on the table.</param>
    /// <param name="param">anonymous parameter.</param>
    /// <returns>true to continue, false to terminate the iterate.</returns>
    public delegate bool IteratorFunction(T item, int x, int y, object[] param = null);

    /// <summary>
    /// Ignore the default data element on the entry.
    /// </summary>
    /// <param name="item">data element on the entry.</param>
    /// <returns>true to skip, false to not.</returns>
    public static bool IgnoreDefault(T item)
    {
        // Compares the cell against default(T), which is 0 for a value type such as int, so zeroed
        // cells count as empty and are skipped.
        T ddata = default(T);
        return object.Equals(ddata, item);
    }

    /// <summary>
    /// Ignore nothing.
    /// </summary>
    /// <param name="item">data element on the entry.</param>
    /// <returns>Always return false.</returns>
    public static bool IgnoreNothing(T item)
    {
        // Used where every cell must reach the callback, including null and default ones.
        return false;
    }

    /// <summary>
    /// Ignore the null entry.
    /// </summary>
    /// <param name="item">data element on the entry.</param>
    /// <returns>true to skip, false to not.</returns>
    public static bool IgnoreNull(T item)
    {
        // For a value type T the item is boxed and never equals null, so this skips nothing for
        // such tables.
        return (null == item);
    }

    /// <summary>
    /// Check if the index's out of range of the specified table
    /// </summary>
    /// <param name="table">specified table.</param>
    /// <param name="x">position x.</param>
    /// <param name="y">position y</param>
    /// <param name="suppressWarning">true to suppress out of table index warning</param>
    /// <returns>true the index is out of range of the table, otherwise false.</returns>
    public static bool CheckIndexOutOfRange(T[,] table, int x, int y, bool suppressWarning = false)
    {
        // A null table counts as out of range, so callers leave through the same check they use
        // for bad indices.
        if (table == null)
        {
            D.Error("null == table");
            return true;
        }

        // GetUpperBound gives the last valid index, which is length minus one for these zero-based
        // arrays. For example, a 4x3 table accepts x from 0 to 3 and y from 0 to 2, so (4, 0) and
        // (0, -1) are both rejected.
        if (x < 0 || x > table.GetUpperBound(0) || y < 0 || y > table.GetUpperBound(1))
        {
            // CrossScan passes true here when it probes neighbours beyond the edge, where leaving
            // the table is expected rather than an error.
            if (!suppressWarning)
            {
                D.Warn(string.Format("Table index out of ranges. X[{0}:{1}] Y[{2}:{3}]",
                    x, table.GetUpperBound(0), y, table.GetUpperBound(1)));
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Fill the entire table with data.
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="data">Filled data.</param>
    /// <returns>Return true if success.</returns>
    public static bool InitTable(T[,] table, T data)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        // The callback writes through the captured table and always returns true, so every cell is
        // overwritten and the result is true for any non-null table.
        return Scan(
            table, (T olddata, int x, int y, object[] param) =>
            {
                table[x, y] = data;
                return true;
            },
            IgnoreNothing,
            0,
            0,
            null
            );
    }

    /// <summary>
    /// Scan all non-null entries in Y-X order 
    /// (it's more cache-efficient than X-Y order) 
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="startColumn">Start position x.</param>
    /// <param name="startRow">Start position y.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool Scan(T[,] table, IteratorFunction iteratorFunction, Predicate<T> ignoreCondition, int startColumn = 0, int startRow = 0, object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        if (iteratorFunction == null)
        {
            D.Error("null == iteratorFunction");
            return false;
        }

        // Dimension 0 is the column count, along x, and dimension 1 is the row count, along y.
        int cols = table.GetLength(0);
        int rows = table.GetLength(1);

        // Rows form the outer loop, so each row is finished from left to right before moving up to
        // the next one.
        for (int j = startRow; j < rows; j++)
        {
            // startColumn is applied again on every row, not only the first. With startColumn 2 on
            // a 5x3 table, the walk visits x 2 to 4 in each row from startRow to 2. A start at or
            // beyond the edge makes the loop run zero times, and the method returns true.
            for (int i = startColumn; i < cols; i++)
            {
                T data = table[i, j];

                if (ignoreCondition(data))
                {
                    continue;
                }

                // False from the callback ends the whole scan at once, not just the current row.
                if (!iteratorFunction(data, i, j, param))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Scan all non-null entries in Y-X order
    /// (it's more cache-efficient than X - Y order) 
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool Scan(T[,] table, IteratorFunction iteratorFunction, object[] param = null)
    {
        // Scans the whole table from (0, 0) with no cells skipped.
        return Scan(table, iteratorFunction, IgnoreNothing, 0, 0, param);
    }

    /// <summary>
    /// Scan a row from left to right / right to left
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="row">Scanned row index.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="leftToRight">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanRow(
        T[,] table,
        int row,
        IteratorFunction iteratorFunction,
        bool leftToRight = true,
        object[] param = null)
    {
        // Passes IgnoreNothing, so every cell in the row reaches the callback.
        return ScanRow(table, row, iteratorFunction, IgnoreNothing, leftToRight, param);
    }

    /// <summary>
    /// Scan a row from left to right / right to left
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="row">Scanned row index.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="leftToRight">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanRow(
        T[,] table,
        int row,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool leftToRight = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        int cols = table.GetLength(0);
        // Right to left starts at the last column, for example column 4 of a 5-column table.
        int startColumn = (leftToRight ? 0 : cols - 1);

        return ScanRow(table, row, startColumn, iteratorFunction, ignoreCondition, leftToRight, param);
    }

    /// <summary>
    /// Scan a row from left to right / right to left
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="row">Scanned row index.</param>
    /// <param name="startColumn">Start column to scan.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="leftToRight">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanRow(
        T[,] table,
        int row,
        int startColumn,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool leftToRight = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        // An out-of-range start column or row logs a warning and returns false without calling the
        // callback.
        if (CheckIndexOutOfRange(table, startColumn, row))
        {
            return false;
        }

        int cols = table.GetLength(0);
        // The end is the far edge in the scan direction: the last column for left to right, column
        // 0 for right to left. Example: 5 columns, startColumn 3 and leftToRight false give end 0
        // and visit columns 3, 2, 1 and 0.
        int endColumn = (!leftToRight ? 0 : cols - 1);

        return ScanRow(table, row, startColumn, endColumn, iteratorFunction, ignoreCondition, leftToRight, param);
    }

    /// <summary>
    /// Scan a row from left to right / right to left
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="row">Scanned row index.</param>
    /// <param name="startColumn">Start column to scan.</param>
    /// <param name="endColumn">End column to scan.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="leftToRight">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanRow(
        T[,] table,
        int row,
        int startColumn,
        int endColumn,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool leftToRight = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        if (iteratorFunction == null)
        {
            D.Error("null == iteratorFunction");
            return false;
        }

        if (CheckIndexOutOfRange(table, startColumn, row))
        {
            return false;
        }

        if (CheckIndexOutOfRange(table, endColumn, row))
        {
            return false;
        }

        // The step and the loop test are picked together, so the index moves toward endColumn and
        // includes it. If startColumn already lies past endColumn in the scan direction, for
        // example start 3 and end 1 from left to right, nothing is visited and the method returns
        // true.
        int iStep = (leftToRight ? 1 : -1);
        Predicate<int> fleteToRight = (x) => x <= endColumn;
        Predicate<int> froghtToLeft = (x) => x >= endColumn;
        Predicate<int> loopCondition = (leftToRight ? fleteToRight : froghtToLeft);

        for (int i = startColumn; loopCondition(i); i += iStep)
        {
            T data = table[i, row];

            if (ignoreCondition(data))
            {
                continue;
            }

            // The callback gets the column as x and the fixed row as y.
            if (!iteratorFunction(data, i, row, param))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scan a column from top to bottom / bottom to top
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="column">Scanned column index.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="bottomToTop">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanColumn(
        T[,] table,
        int column,
        IteratorFunction iteratorFunction,
        bool bottomToTop = true,
        object[] param = null)
    {
        // Passes IgnoreNothing, so every cell in the column reaches the callback.
        return ScanColumn(table, column, iteratorFunction, IgnoreNothing, bottomToTop, param);
    }

    /// <summary>
    /// Scan a column from top to bottom / bottom to top
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="column">Scanned column index.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="bottomToTop">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanColumn(
        T[,] table,
        int column,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool bottomToTop = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        int rows = table.GetLength(1);
        // Bottom to top starts at row 0, the bottom edge because the origin is at the bottom left,
        // and top to bottom starts at the last row.
        int startRow = (!bottomToTop ? rows - 1 : 0);

        return ScanColumn(table, column, startRow, iteratorFunction, ignoreCondition, bottomToTop, param);
    }

    /// <summary>
    /// Scan a column from top to bottom / bottom to top
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="column">Scanned column index.</param>
    /// <param name="startRow">Start row to scan.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="bottomToTop">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanColumn(
        T[,] table,
        int column,
        int startRow,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool bottomToTop = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        if (CheckIndexOutOfRange(table, column, startRow))
        {
            return false;
        }

        int rows = table.GetLength(1);
        // The end row mirrors the start: the last row for bottom to top, row 0 for top to bottom.
        // For example, 4 rows with startRow 1 and bottomToTop true visit rows 1, 2 and 3.
        int end = (!bottomToTop ? 0 : rows - 1);

        return ScanColumn(table, column, startRow, end, iteratorFunction, ignoreCondition, bottomToTop, param);
    }

    /// <summary>
    /// Scan a column from top to bottom / bottom to top
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="column">Scanned column index.</param>
    /// <param name="startRow">Start row to scan.</param>
    /// <param name="end">End row to scan.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="bottomToTop">Scan order.</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool ScanColumn(
        T[,] table,
        int column,
        int startRow,
        int end,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        bool bottomToTop = true,
        object[] param = null)
    {
        if (table == null)
        {
            D.Error("null == table");
            return false;
        }

        if (iteratorFunction == null)
        {
            D.Error("null == iteratorFunction");
            return false;
        }

        if (CheckIndexOutOfRange(table, column, startRow))
        {
            return false;
        }

        if (CheckIndexOutOfRange(table, column, end))
        {
            return false;
        }

        // Uses the same inclusive stepping as ScanRow, moving along y with x fixed. A start
        // already beyond end in the scan direction visits nothing and returns true.
        int iStep = (!bottomToTop ? -1 : 1);
        Predicate<int> fbotomToTop = (y) => y <= end;
        Predicate<int> ftopToBottom = (y) => y >= end;
        Predicate<int> loopCondition = (!bottomToTop ? ftopToBottom : fbotomToTop);

        for (int i = startRow; loopCondition(i); i += iStep)
        {
            T data = table[column, i];

            if (ignoreCondition(data))
            {
                continue;
            }

            // The arguments go in as (column, row), so the callback sees x and y in the same order
            // as in the row scans.
            if (!iteratorFunction(data, column, i, param))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Cross Iterate the table through the specified index
    /// </summary>
    /// <param name="table">Specified table.</param>
    /// <param name="indexX">Start position x.</param>
    /// <param name="indexY">Start position y.</param>
    /// <param name="iteratorFunction">Your iterator handling the data elements.</param>
    /// <param name="ignoreCondition">Ignore condition.</param>
    /// <param name="onBeginIterate">Callback before iterating each round</param>
    /// <param name="ignoreStartingIndex">Ignore the starting entry or not</param>
    /// <param name="param">Optional anonymous parameter.</param>
    /// <returns>Returns false if iteratorFunction has failure execution.</returns>
    public static bool CrossScan(
        T[,] table,
        int indexX,
        int indexY,
        IteratorFunction iteratorFunction,
        Predicate<T> ignoreCondition,
        Action onBeginIterate = null,
        bool ignoreStartingIndex = true,
        object[] param = null)
    {
        // A null table also stops here, since CheckIndexOutOfRange treats it as out of range.
        if (CheckIndexOutOfRange(table, indexX, indexY))
        {
            return false;
        }

        if (iteratorFunction == null)
        {
            D.Error("null == iteratorFunction");
            return false;
        }

        // Results are joined with the non-short-circuit &, so all four arms still run after one of
        // them fails. False from a callback ends only the arm it happened in, but it makes the
        // overall result false.
        bool result = true;
        // Each callback receives this wrapper instead of param: slot 0 holds a direction code and
        // slot 1 the caller's param. The codes are 0 for the start cell, 1 for increasing x, 2 for
        // decreasing x, 3 for increasing y (upward, since the origin is at the bottom left) and 4
        // for decreasing y. The one array is rewritten before each arm, so a callback that keeps a
        // reference to it sees only the latest code.
        object[] findirectionParam = new object[2] { 0, param };

        // The centre cell is visited only when ignoreStartingIndex is false. The arms always start
        // one step away, so the centre is never visited twice.
        if (!ignoreStartingIndex)
        {
            T data = table[indexX, indexY];

            if (!ignoreCondition(data))
            {
                result &= iteratorFunction(data, indexX, indexY, findirectionParam);
            }
        }

        // Probes the neighbour with warnings suppressed. A cell on the right edge gets no right
        // arm and no onBeginIterate call for it.
        if (!CheckIndexOutOfRange(table, indexX + 1, indexY, true))
        {
            if (onBeginIterate != null)
            {
                // onBeginIterate fires once before each arm that exists, so in a 3x3 table corner
                // (0, 0) gets two calls, for the right and up arms, and the centre cell gets four.
                onBeginIterate();
            }

            findirectionParam[0] = 1;
            // Runs from x + 1 to the last column on row indexY.
            result &= ScanRow(table, indexY, indexX + 1, iteratorFunction, ignoreCondition, true, findirectionParam);
        }

        if (!CheckIndexOutOfRange(table, indexX - 1, indexY, true))
        {
            if (onBeginIterate != null)
            {
                onBeginIterate();
            }

            findirectionParam[0] = 2;
            // Runs from x - 1 down to column 0 on row indexY.
            result &= ScanRow(table, indexY, indexX - 1, iteratorFunction, ignoreCondition, false, findirectionParam);
        }

        if (!CheckIndexOutOfRange(table, indexX, indexY + 1, true))
        {
            if (onBeginIterate != null)
            {
                onBeginIterate();
            }

            findirectionParam[0] = 3;
            // Runs from y + 1 up to the top row in column indexX.
            result &= ScanColumn(table, indexX, indexY + 1, iteratorFunction, ignoreCondition, true, findirectionParam);
        }

        if (!CheckIndexOutOfRange(table, indexX, indexY - 1, true))
        {
            if (onBeginIterate != null)
            {
                onBeginIterate();
            }

            findirectionParam[0] = 4;
            // Runs from y - 1 down to row 0 in column indexX.
            result &= result & ScanColumn(table, indexX, indexY - 1, iteratorFunction, ignoreCondition, false, findirectionParam);
        }

        return result;
    }
}
