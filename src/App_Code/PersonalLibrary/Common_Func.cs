/*
 * Date helpers: the start of the current academic year, and a date packed into one yyyyMMdd
 * integer.
 */
using System;

namespace PersonalLibrary
{
    public class Common_Func
    {
        //----------------------------------------------
        //-- 取得學年度起始日期(8月1日)
        public DateTime Get_SchoolYear()
        {
            DateTime iNow = DateTime.Now;
            // Before August the year began the previous August, so March 2024 gives 2024-08-01
            // minus one year: 2023-08-01.
            return new DateTime(iNow.Month >= 8 ? iNow.Year : iNow.Year - 1, 8, 1);
        }

        //----------------------------------------------
        //-- 日期轉為 yyyyMMdd 數字
        public int Date_2_Int(DateTime iDate)
        {
            // 2024-03-05 gives 20240305.
            return iDate.Year * 10000 + iDate.Month * 100 + iDate.Day;
        }
    }
}
