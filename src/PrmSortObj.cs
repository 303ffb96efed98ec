/*
 * Orders TMySqlPrmItem objects by Prm name, ignoring case, under en-US culture rules; any other
 * object type makes the cast throw.
 */
using System.Collections;
using System.Globalization;

/// <summary>
/// Сортировщик параметров MY_SQL по имени.
/// </summary>
public class PrmSortObj : IComparer
{
    #region IComparer Members

    int IComparer.Compare(object x, object y)
    {
        return string.Compare(
            ((TMySqlPrmItemN.TMySqlPrmItem)x).Prm,
            ((TMySqlPrmItemN.TMySqlPrmItem)y).Prm,
            true,
            new CultureInfo("en-US")
        );
    }
    #endregion //IComparer Members
}
