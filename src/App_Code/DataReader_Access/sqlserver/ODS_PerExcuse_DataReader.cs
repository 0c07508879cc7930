/*
 * Reads rows of the PerExcuse table with ExcuseClsID 'A' for paged display: Select_PerExcuse
 * returns one page as an open data reader and GetCount_PerExcuse returns the total row count under
 * the same filters. Both methods build a single SQL batch that copies matching rows into #temp1
 * with a running RowNumber in BeginDate DESC order, reads from that table and then drops it.
 * Callers whose mg_id is neither "Admin" nor "Oper" see only rows whose PersonID equals mg_id. The
 * date filter is a single BeginDate when set_ClockDate differs from "19110101", and otherwise runs
 * from Common_Func.Get_SchoolYear through today as yyyyMMdd integers.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Data.SqlClient;
using PersonalLibrary;

public class ODS_PerExcuse_DataReader
{
    /// <summary>
    /// Set by Initialize from the constructor; each query opens its own SqlConnection with this
    /// string.
    /// </summary>
    private string Sql_ConnString = "";

	public ODS_PerExcuse_DataReader()
	{
        // Calling Initialize here makes a missing or blank connection string throw when the object
        // is created, before any query runs.
        Initialize();
	}

    //----------------------------------------------
    //-- 初始化連接資料庫字串
    public void Initialize()
    {
        //取出connectionStrings連接字串 
        if (System.Web.Configuration.WebConfigurationManager.ConnectionStrings["PersonalConnectionString"] == null || System.Web.Configuration.WebConfigurationManager.ConnectionStrings["PersonalConnectionString"].ConnectionString.Trim() == "")
            throw new Exception("Web.Config 的 <connectionStrings> 區段中，要有一個名稱為 PersonalConnectionString 資料庫連接字串。");

        Sql_ConnString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["PersonalConnectionString"].ConnectionString;
    }

    
    /// <summary>
    /// The reader is opened with CommandBehavior.CloseConnection, so the caller owns the connection
    /// and must close the reader to release it.
    /// </summary>
    public SqlDataReader Select_PerExcuse(string SortColumn, int startRowIndex, int maximumRows, string mg_id, string BeginDate, string set_ClockDate)
    {
        Common_Func cdBiz = new Common_Func();

        string sql_str = "";
        string sql_where = "";
        
        // The connection is opened only just before ExecuteReader, after the whole batch is built.
        SqlConnection objConnection = new SqlConnection(Sql_ConnString);

        //為了確保能夠分頁準確排序，故先依指定順序進行排序(給流水號)
        //再依指定條件取出資料(依分頁起迄筆數)
        //完成分頁資料擷取後再刪除暫存資料表以釋放空間並依指定條件重新排序
        if (set_ClockDate != "19110101")
        {
            sql_where = "";
            // Convert.ToInt32 throws FormatException on non-numeric input, so such a value fails
            // before any SQL runs; leading zeros are dropped, so "0012" becomes 12.
            sql_where = sql_where + " ( c.BeginDate = '" + Convert.ToInt32(set_ClockDate) + "' ) ";

            // SELECT ... INTO with IDENTITY numbers the rows in the order of the ORDER BY appended
            // below, which lets the later BETWEEN pick a stable page.
            sql_str ="SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.ExcuseClsId,c.BeginDate,c.BeginTime,"; 
            sql_str +="c.EndDate,c.EndTime,c.ExcuseCount INTO #temp1 ";

            //一般人只拿自己的請假單
            if ((mg_id != "Admin") && (mg_id != "Oper"))
            {
                sql_str += " From PerExcuse c where ( c.PersonID = @mg_id and c.ExcuseClsID = 'A' ) and ";
            }
            else
            {
                sql_str += " From PerExcuse c where  ( c.ExcuseClsID = 'A' ) and ";
            }
            
            sql_str += sql_where; 
            sql_str += " ORDER BY c.BeginDate DESC ;";
            sql_str += " SELECT * from #temp1 ";

            //Add Row Start And  Row End
            sql_str += " where RowNumber Between " + (startRowIndex + 1) + " And " + (startRowIndex + maximumRows);

            //DROP Temp Table
            sql_str += " ORDER BY BeginDate DESC; DROP TABLE #temp1 ";
            
            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            objCommand.CommandText = sql_str;
            // The parameter is added in both role cases, but the Admin/Oper text does not
            // reference @mg_id.
            objCommand.Parameters.AddWithValue("mg_id", mg_id);
            
            objConnection.Open();
            return objCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }
        else
        {
            //取得學年度起始日期
            DateTime iSchoolYear = cdBiz.Get_SchoolYear();
            
            // 也就是 int yyyyMMdd
            int sBeginDate = cdBiz.Date_2_Int(iSchoolYear);

            // 整段起迄日期
            int sEndDate = cdBiz.Date_2_Int(System.DateTime.Now);
            
            sql_str = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.ExcuseClsID,c.BeginDate,c.BeginTime,";
            sql_str +="c.EndDate,c.EndTime,c.ExcuseCount INTO #temp1 ";

            //一般人只拿自己的請假單
            if ((mg_id != "Admin") && (mg_id != "Oper"))
            {
                sql_str += " From PerExcuse c where ( c.PersonID = @mg_id and c.ExcuseClsID = 'A' ) and ";
            }
            else
            {
                sql_str += " From PerExcuse c where  ( c.ExcuseClsID = 'A' ) and ";
            }
            // BETWEEN includes both ends, so rows dated on the school-year start and rows dated
            // today are both counted.
            sql_str += " ( c.BeginDate between @Sdate and @Edate ) ";
            sql_str += " ORDER BY c.BeginDate DESC ;";
            sql_str += " SELECT * from #temp1 ";

            //Add Row Start And  Row End
            sql_str += " where RowNumber Between " + (startRowIndex + 1) + " And " + (startRowIndex + maximumRows);

            //DROP Temp Table
            sql_str += " ORDER BY BeginDate DESC; DROP TABLE #temp1 ";

            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            objCommand.CommandText = sql_str;
            objCommand.Parameters.AddWithValue("mg_id", mg_id);
            // Sdate and Edate are passed as yyyyMMdd integers from Date_2_Int, so they are
            // compared as numbers with BeginDate.
            objCommand.Parameters.AddWithValue("Sdate", sBeginDate);
            objCommand.Parameters.AddWithValue("Edate", sEndDate);

            objConnection.Open();
            return objCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }

    //------------------------------------------------
    //-- 取得 Querystring 傳入條件下的資料庫的所有筆數
    //-- 資料筆數以 HttpContext 保存，所以必須在 Web 應用程式中執行 
    public int GetCount_PerExcuse(string SortColumn, int startRowIndex, int maximumRows, string mg_id, string BeginDate, string set_ClockDate)
    {
        int iCount = 0;

        HttpContext _myContext = HttpContext.Current;

        Common_Func cdBiz = new Common_Func();

        string sql_str = "";
        string sql_where = "";
        
        SqlConnection objConnection = new SqlConnection(Sql_ConnString);

        //為了確保能夠分頁準確排序，故先依指定順序進行排序(給流水號)
        //再依指定條件取出資料(依分頁起迄筆數)
        //完成分頁資料擷取後再刪除暫存資料表以釋放空間並依指定條件重新排序
        if (set_ClockDate != "19110101")
        {
            sql_where = "";
            sql_where = sql_where + " ( c.BeginDate = '" + Convert.ToInt32(set_ClockDate) + "' ) ";

            sql_str = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.ExcuseClsId,c.BeginDate,c.BeginTime,";
            sql_str += "c.EndDate,c.EndTime,c.ExcuseCount INTO #temp1 ";
            
            //一般人只拿自己的請假單
            if ((mg_id != "Admin") && (mg_id != "Oper"))
            {
                sql_str += " From PerExcuse c where ( c.PersonID = @mg_id and c.ExcuseClsID = 'A' ) and ";
            }
            else
            {
                sql_str += " From PerExcuse c where  ( c.ExcuseClsID = 'A' ) and ";
            }

            sql_str += sql_where;
            sql_str += " ORDER BY c.BeginDate DESC ;";
            // Count(*) is the only result set in the batch, and ExecuteScalar returns its single
            // value.
            sql_str += " SELECT Count(*) from #temp1; ";
            sql_str += " DROP TABLE #temp1 ";
            
            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            objCommand.CommandText = sql_str;
            objCommand.Parameters.AddWithValue("mg_id", mg_id);
           
            objConnection.Open();
            // Count(*) returns an int, so the unboxing cast matches the scalar's type.
            iCount = (int)objCommand.ExecuteScalar();
            // Unlike Select_PerExcuse, this method closes the connection itself because the scalar
            // has already been read in full.
            objCommand.Dispose();
            objConnection.Close();

            // The fixed key is shared by every caller, so each call overwrites the last count and
            // then reads it back.
            _myContext.Cache["GetCount_PerExcuse"] = iCount;

            return (int)_myContext.Cache["GetCount_PerExcuse"];
        }
        else
        {
            //取得學年度起始日期
            DateTime iSchoolYear = cdBiz.Get_SchoolYear();
            
            // 也就是 int yyyyMMdd
            int sBeginDate = cdBiz.Date_2_Int(iSchoolYear);

            // 整段起迄日期
            int sEndDate = cdBiz.Date_2_Int(System.DateTime.Now);

            sql_str = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.ExcuseClsId,c.BeginDate,c.BeginTime,";
            sql_str += "c.EndDate,c.EndTime,c.ExcuseCount INTO #temp1 ";
            
            //一般人只拿自己的請假單
            if ((mg_id != "Admin") && (mg_id != "Oper"))
            {
                sql_str += " From PerExcuse c where ( c.PersonID = @mg_id and c.ExcuseClsID = 'A' ) and ";
            }
            else
            {
                sql_str += " From PerExcuse c where  ( c.ExcuseClsID = 'A' ) and ";
            }

            // The date range is built in the same way as in Select_PerExcuse, so counts and pages
            // cover the same rows.
            sql_str += "( c.BeginDate between @Sdate and @Edate ) ";
            sql_str += " ORDER BY c.BeginDate DESC ;";
            sql_str += " SELECT Count(*)  from #temp1; ";
            sql_str += " DROP TABLE #temp1 ";
            
            SqlCommand objCommand = new SqlCommand();
            objCommand.Connection = objConnection;
            objCommand.CommandText = sql_str;
            objCommand.Parameters.AddWithValue("mg_id", mg_id);
            objCommand.Parameters.AddWithValue("Sdate", sBeginDate);
            objCommand.Parameters.AddWithValue("Edate", sEndDate);
            
            objConnection.Open();
            iCount = (int)objCommand.ExecuteScalar();
            objCommand.Dispose();
            objConnection.Close();

            // As in the other case, the count is stored under the shared key before it is
            // returned.
            _myContext.Cache["GetCount_PerExcuse"] = iCount;

            return (int)_myContext.Cache["GetCount_PerExcuse"];
        }
    }
}
