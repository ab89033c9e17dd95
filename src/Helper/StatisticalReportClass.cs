/*
 * Loads one spreadsheet into a SQLite table and later fills a copy of an Excel template from that
 * table and from change records. ExcelToDataTable reads the first sheet of a workbook and drops
 * and recreates 土地利用现状分类面积汇总表 in BGTJ.sqlite under the temp folder, with one Varchar column per
 * sheet column. It then inserts either the single row for the region code or the first ten rows.
 * ExportTDLYXZBGB reads that table together with JCTJB_GQ and TDLYXZBGB from the same file and
 * turns areas into (Cells_X, Cells_Y, BGMJ) rows for CellHelper. The export returns false when the
 * loaded table holds no row with the region code.
 */
using ExcelDataReader;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.ExtensionMethod;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using WpfApp1.Model;

namespace WpfApp1.Helper
{
    /// <summary>
    /// No state is kept between calls, and each public entry point opens its own SQLite helper from
    /// the temp path it is given.
    /// </summary>
    public class StatisticalReportClass
    {
        /// <summary>
        /// 导出土地利用现状变更表
        /// </summary>
        public bool ExportTDLYXZBGB(string saveCurrentPath, AnalysisExport analysisExport, string temppath)
        {
            IRDBHelper rdbHelper = null;

            System.IO.FileInfo finfo = new System.IO.FileInfo(analysisExport.JCSJExcelName);
            // This is the same table name that ExcelToDataTable recreates and fills, so both
            // methods must agree on it.
            string tableName = "土地利用现状分类面积汇总表";
            // Single quotes are doubled so that the code stays inside the SQL string literals it
            // is formatted into below.
            string xzqdm = (analysisExport.XZQDM ?? string.Empty).Replace("'", "''");
            string templatePath = System.AppDomain.CurrentDomain.BaseDirectory + @"Template\土地利用现状变更表.xlsx";
            // The template is copied over any existing file before any query runs, so an early
            // false return still leaves a fresh, unfilled copy at saveCurrentPath.
            System.IO.File.Copy(templatePath, saveCurrentPath, true);
            // Starts with no columns and collects every cell row from the queries below.
            DataTable dtALL = new DataTable();
            // Opens the database file that ExcelToDataTable wrote to when it was given the same
            // temp folder.
            rdbHelper = RDBFactory.CreateDbHelper("Data Source=" + temppath + @"\BGTJ.sqlite", DatabaseType.SQLite);

            // Each JCTJB_GQ record yields a before code and an after code: the first four
            // characters of BGQDLBM/BGHDLBM, or the first three of BGQCZCSXM/BGHCZCSXM when that
            // field is not '空'. Two sums are unioned. The first folds the listed codes and codes
            // starting with '20' into 'JSYD' and keeps only changed pairs that touch JSYD. The
            // second keeps every changed raw pair. Each pair then takes its cell from TDLYXZBGB,
            // and the NOTNULL filter drops pairs that have no cell.
            DataTable dt = rdbHelper.ExecuteDatatable("TDLYXZBGB", @" select  Cells_X,Cells_Y,BGMJ from 
 (
 select bgq,bgh,SUM(BGMJ)BGMJ from (
select  bgq,bgh,SUM(BGMJ)BGMJ  from 
 (
select  
 case when bgq in('1001', '1002', '1003', '1007', '1008', '1009', '1109' )or  substr(bgq, 1, 2)='20'  THEN 'JSYD' ELSE bgq END bgq, 
 case when bgh in('1001', '1002', '1003', '1007', '1008', '1009', '1109')or  substr(bgh, 1, 2)='20'  THEN 'JSYD' ELSE bgh END bgh , BGMJ from (select case when BGQCZCSXM='空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from (select   substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ  )A )A 
 
 )A WHERE bgq<>bgh and (bgq='JSYD' OR bgh='JSYD' ) GROUP BY bgq,bgh 
 union ALL
select  bgq,bgh,SUM(BGMJ)BGMJ  from 
 (
select case when BGQCZCSXM='空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from (select   substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ )A 
 )A WHERE bgq<>bgh GROUP BY bgq,bgh 
 )A GROUP BY bgq,bgh 
 )A  left JOIN TDLYXZBGB B ON a.bgh = B.bgh and a.bgq = B.bgq where Cells_X NOTNULL and Cells_Y NOTNULL ", true);
            if (dt != null && dt.Rows.Count > 0)
            {
                // For example, a record going from '0101' to a BGHCZCSXM of '201' is summed once
                // as (0101, JSYD) and once as (0101, 201). Each lands in its own cell if TDLYXZBGB
                // lists it. The first merge gives dtALL its columns, and with no primary key,
                // later merges append rows.
                dtALL.Merge(dt);
            }

            // Finds which of the first two columns holds the region code; the CASE gives 'column1'
            // when column1 matches and otherwise 'column2'.
            DataTable dt1f = rdbHelper.ExecuteDatatable("tab", string.Format(@"select  case WHEN column1='{0}' THEN'column1' ELSE 'column2' END ColumnName from  {1} WHERE column1='{0}' or column2='{0}' ", xzqdm, tableName), true);
            if (dt1f == null || dt1f.Rows.Count == 0)
            {
                // Reached when no row holds the code in either column, for example when
                // ExcelToDataTable kept no matching row; no cells are written.
                return false;
            }
            // When several rows match, the first row returned decides which layout is read below.
            string columnName = dt1f.Rows[0][0].ToTrim();
            if (columnName == "column1")
            {
                // Reads the matching row as one line of cells with Cells_X '4'. Cells_Y 2–19 take
                // column11–28, 20–27 take column3–10, 28–34 take column43–49, 36–49 take
                // column29–42, and 50–57 take column50–57. Cells_Y 35 gets no value. Each value is
                // rounded to four decimals.
                dt = rdbHelper.ExecuteDatatable("SNMMJ", string.Format(@" 
select '4' Cells_X, '2' Cells_Y,  round(column11,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '3' Cells_Y,  round(column12,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '4' Cells_Y,  round(column13,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '5' Cells_Y,  round(column14,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '6' Cells_Y,  round(column15,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '7' Cells_Y,  round(column16,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '8' Cells_Y,  round(column17,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '9' Cells_Y,  round(column18,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '10' Cells_Y, round(column19,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '11' Cells_Y, round(column20,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '12' Cells_Y, round(column21,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '13' Cells_Y, round(column22,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '14' Cells_Y, round(column23,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '15' Cells_Y, round(column24,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '16' Cells_Y, round(column25,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '17' Cells_Y, round(column26,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '18' Cells_Y, round(column27,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '19' Cells_Y, round(column28,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '20' Cells_Y, round(column3,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '21' Cells_Y, round(column4,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '22' Cells_Y, round(column5,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '23' Cells_Y, round(column6,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '24' Cells_Y, round(column7,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '25' Cells_Y, round(column8,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '26' Cells_Y, round(column9,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '27' Cells_Y, round(column10,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '28' Cells_Y, round(column43,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '29' Cells_Y, round(column44,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '30' Cells_Y, round(column45,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '31' Cells_Y, round(column46,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '32' Cells_Y, round(column47,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '33' Cells_Y, round(column48,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '34' Cells_Y, round(column49,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '36' Cells_Y, round(column29,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '37' Cells_Y, round(column30,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '38' Cells_Y, round(column31,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '39' Cells_Y, round(column32,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '40' Cells_Y, round(column33,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '41' Cells_Y, round(column34,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '42' Cells_Y, round(column35,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '43' Cells_Y, round(column36,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '44' Cells_Y, round(column37,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '45' Cells_Y, round(column38,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '46' Cells_Y, round(column39,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '47' Cells_Y, round(column40,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '48' Cells_Y, round(column41,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '49' Cells_Y, round(column42,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '50' Cells_Y, round(column50,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '51' Cells_Y, round(column51,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '52' Cells_Y, round(column52,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '53' Cells_Y, round(column53,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '54' Cells_Y, round(column54,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '55' Cells_Y, round(column55,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '56' Cells_Y, round(column56,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '57' Cells_Y, round(column57,4) BGMJ FROM {2}  WHERE {1}='{0}'  ", xzqdm, columnName, tableName), true);
            }
            else if (columnName == "column2")
            {
                // This is the same cell layout as the column1 branch, but each value is read one
                // column further right. For example, Cells_Y 20 reads column4 here instead of
                // column3, and Cells_Y 57 reads column58 instead of column57.
                dt = rdbHelper.ExecuteDatatable("SNMMJ", string.Format(@" 
select '4' Cells_X, '2' Cells_Y,  round(column12,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '3' Cells_Y,  round(column13,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '4' Cells_Y,  round(column14,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '5' Cells_Y,  round(column15,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '6' Cells_Y,  round(column16,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '7' Cells_Y,  round(column17,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '8' Cells_Y,  round(column18,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '9' Cells_Y,  round(column19,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '10' Cells_Y, round(column20,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '11' Cells_Y, round(column21,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '12' Cells_Y, round(column22,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '13' Cells_Y, round(column23,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '14' Cells_Y, round(column24,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '15' Cells_Y, round(column25,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '16' Cells_Y, round(column26,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '17' Cells_Y, round(column27,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '18' Cells_Y, round(column28,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '19' Cells_Y, round(column29,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '20' Cells_Y, round(column4,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '21' Cells_Y, round(column5,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '22' Cells_Y, round(column6,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '23' Cells_Y, round(column7,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
SELECT '4' Cells_X, '24' Cells_Y, round(column8,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '25' Cells_Y, round(column9,4)  BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '26' Cells_Y, round(column10,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '27' Cells_Y, round(column11,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '28' Cells_Y, round(column44,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '29' Cells_Y, round(column45,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '30' Cells_Y, round(column46,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '31' Cells_Y, round(column47,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '32' Cells_Y, round(column48,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '33' Cells_Y, round(column49,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '34' Cells_Y, round(column50,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '36' Cells_Y, round(column30,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '37' Cells_Y, round(column31,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '38' Cells_Y, round(column32,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '39' Cells_Y, round(column33,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '40' Cells_Y, round(column34,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '41' Cells_Y, round(column35,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '42' Cells_Y, round(column36,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '43' Cells_Y, round(column37,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '44' Cells_Y, round(column38,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '45' Cells_Y, round(column39,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '46' Cells_Y, round(column40,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '47' Cells_Y, round(column41,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '48' Cells_Y, round(column42,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '49' Cells_Y, round(column43,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '50' Cells_Y, round(column51,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '51' Cells_Y, round(column52,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '52' Cells_Y, round(column53,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '53' Cells_Y, round(column54,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '54' Cells_Y, round(column55,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '55' Cells_Y, round(column56,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '56' Cells_Y, round(column57,4) BGMJ FROM {2}  WHERE {1}='{0}'  UNION ALL
select '4' Cells_X, '57' Cells_Y, round(column58,4) BGMJ FROM {2}  WHERE {1}='{0}'  ", xzqdm, columnName, tableName), true);
            }
            // An empty result adds nothing, so the Cells_X '4' cells are left as they are in the
            // template.
            if (dt != null && dt.Rows.Count > 0)
            {
                dtALL.Merge(dt);
            }
            // Only records with XZQTZLX '1' or '3' are used. Type '1' counts its before code and
            // type '3' its after code, with areas summed per code. For example, a type '1' record
            // from 0101 to 0102 with area 2.5 adds 2.5 to 0101. Each code gets its Cells_Y from
            // the TDLYXZBGB row whose bgh is that code and whose Cells_X is '12', and it is output
            // under Cells_X '5'.
            dt = rdbHelper.ExecuteDatatable("XZQDR", string.Format(@" select '5' Cells_X,Cells_Y,BGMJ from  
 (
select case when XZQTZLX='1' then bgq ELSE bgh end dlbm, SUM(BGMJ) BGMJ from 
(
select case when BGQCZCSXM='空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ,XZQTZLX
 from 
 (
 select  substr(BGQDLBM, 1, 4) BGQDLBM, substr(BGQCZCSXM, 1, 3) BGQCZCSXM, substr(BGHDLBM, 1, 4) BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ 
 )A WHERE  XZQTZLX in ('1','3')  
 )A GROUP BY dlbm
 )a left join TDLYXZBGB B  on a.DLBM= B.bgh where b.Cells_X='12' "), true);
            if (dt != null && dt.Rows.Count > 0)
            {
                dtALL.Merge(dt);
            }

            // Works like the query above, but for XZQTZLX '2' or '4' it always counts the before
            // code and outputs under Cells_X '6'. Because the WHERE clause tests b.Cells_X, codes
            // with no Cells_X '12' row in TDLYXZBGB are dropped rather than kept with null cells.
            dt = rdbHelper.ExecuteDatatable("XZQDC", string.Format(@"  select '6' Cells_X,Cells_Y,BGMJ from  
 (
select  bgq dlbm, SUM(BGMJ) BGMJ from 
(
select case when BGQCZCSXM='空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ,XZQTZLX
 from 
 (
 select  substr(BGQDLBM, 1, 4) BGQDLBM, substr(BGQCZCSXM, 1, 3) BGQCZCSXM, substr(BGHDLBM, 1, 4) BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ 
 )A WHERE  XZQTZLX in ('2','4')  
 )A GROUP BY dlbm
 )a left join TDLYXZBGB B  on a.DLBM= B.bgh where b.Cells_X='12' "), true);
            if (dt != null && dt.Rows.Count > 0)
            {
                dtALL.Merge(dt);
            }

            // All gathered cell rows go to CellHelper in one table, together with the path of the
            // template copy made at the start.
            CellHelper.SetFileToDisk(dtALL, saveCurrentPath, 0);
            CellHelper.Import(saveCurrentPath);

            // True only means the region code was found; any of the cell queries may have returned
            // nothing.
            return true;
        }
        #region 导入EXCEL
        /// <summary>
        /// 读取Excel数据
        /// </summary>
        public void ExcelToDataTable(string temppath, string NCDataDir, string xzqdm)
        {
            DataTable dic = null;
            IRDBHelper rdbHelper = null;
            try
            {
                // This path must match the temp folder later passed to ExportTDLYXZBGB, which
                // opens the same file.
                string SQLitePath = temppath + @"\BGTJ.sqlite";
                rdbHelper = RDBFactory.CreateDbHelper("Data Source=" + SQLitePath, DatabaseType.SQLite);
                System.IO.FileInfo finfo = new System.IO.FileInfo(NCDataDir);
                string tableName = "土地利用现状分类面积汇总表";
                // The file is opened read-only. A missing file or one locked for reading throws
                // here and is logged and rethrown by the catch below.
                using (FileStream fs = File.Open(finfo.FullName, FileMode.Open, FileAccess.Read))
                {
                    // ExcelDataReader picks the workbook format from the stream's content, not
                    // from the file extension.
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(fs))
                    {
                        DataSet dataSet = reader.AsDataSet();
                        // Only the first sheet is used. Without a header-row setting, the first
                        // sheet row is loaded as data rather than as column names.
                        dic = dataSet.Tables[0];
                        Dictionary<string, string> dics = GetColumns(dic);
                        // The table is dropped and recreated before the row check below, so an
                        // empty sheet still leaves an empty table, and the export will then return
                        // false.
                        CreateTableSql(rdbHelper, tableName, dics);

                        if (dic != null && dic.Rows.Count > 0)
                        {

                            // A summary-table workbook keeps only the row whose column2 equals the
                            // region code; any other file keeps its first ten rows.
                            if (finfo.Name.StartsWith("土地利用现状分类面积汇总表"))
                            {
                                DataTable dt = dic.Clone();
                                // Only column2 is matched here, although the export also accepts
                                // the code in column1.
                                DataRow[] dr = dic.Select(" column2='" + (xzqdm ?? string.Empty).Replace("'", "''") + "' ");
                                // When nothing matches, the empty clone replaces dic and no rows
                                // are inserted.
                                if (dr != null && dr.Length != 0)
                                    dt.ImportRow(dr[0]);
                                dic = dt;
                            }
                            else
                            {
                                // With fewer than ten rows, the sheet table itself comes back
                                // unchanged.
                                dic = DtSelectTop(10, dic);
                            }

                            // Row values are written using the same column list that created the
                            // table.
                            Insert_sql(dic, dics, rdbHelper, tableName);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on, so the caller does not export from a dropped
                // or empty table.
                LogAPI.Debug("读取Excel数据错误(成果输出)：" + ex.Message);
                LogAPI.Debug("读取Excel数据错误(成果输出)：" + ex.StackTrace);
                throw ex;
            }
            finally
            {
                // This clears whichever table dic points to at this point, which is the filtered
                // table when filtering ran.
                if (dic != null)
                {
                    dic.Clear();
                    dic = null;
                }
            }
        }

        /// <summary>
        /// 提取DataTable中前N条数据
        /// </summary>
        /// <param name="TopItem">要提取的数据条数</param>
        /// <param name="oDT">要提取的数据源</param>
        /// <returns>返回DataTable</returns>
        public static DataTable DtSelectTop(int TopItem, DataTable oDT)
        {
            // With fewer rows than TopItem, oDT itself is returned, not a copy, while exactly
            // TopItem rows still produce a copy. For example, 25 rows with TopItem 10 give a new
            // table of the first 10 rows, and 7 rows give oDT.
            if (oDT.Rows.Count < TopItem) return oDT;
            else
            {
                DataTable NewDT = oDT.Clone();
                // A filter that is always true returns every row as an array, which the loop
                // indexes up to TopItem - 1.
                DataRow[] MyRow = oDT.Select("1=1");
                for (int i = 0; i < TopItem; i++)
                {
                    NewDT.ImportRow(MyRow[i]);
                }
                return NewDT;
            }
        }
        /// <summary>
        /// Every column is typed Varchar, so all values are stored as text. DataTable column names
        /// are unique, so Add never meets a duplicate key.
        /// </summary>
        public static Dictionary<string, string> GetColumns(DataTable dic)
        {
            Dictionary<string, string> dics = new Dictionary<string, string>();
            foreach (DataColumn dr in dic.Columns)
            {
                dics.Add(dr.ColumnName, "Varchar");
            }
            return dics;
        }

        protected void CreateTableSql(IRDBHelper rdbHelper, string tableName, Dictionary<string, string> table)
        {
            string cmdText = string.Empty;
            try
            {
                // For columns Column0 and Column1, the finished text is "CREATE TABLE if not
                // exists T(column0  Varchar,column1  Varchar);". Names are trimmed and lowercased,
                // and because SQLite matches identifiers without regard to case, Insert_sql can
                // still use the original names.
                var cmd = "CREATE TABLE if not exists " + tableName + "(";
                foreach (var ss in table)
                {
                    cmd = cmd + ss.Key.Trim().ToLower() + "  " + ss.Value + ",";
                }
                // TrimEnd removes only the comma after the last column. With no columns, the
                // statement ends in "()", which SQLite rejects with an error.
                cmdText = cmd.TrimEnd(',') + ");";
                // Dropping first means "if not exists" always creates the table anew, so earlier
                // rows and columns from a previous import are gone.
                rdbHelper.ExecuteNonQueryWithException(" DROP TABLE if exists " + tableName);
                rdbHelper.ExecuteNonQueryWithException(cmdText);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Turns every row into its own INSERT statement and sends them to SQLite in batches of up
        /// to 10,000 statements, each batch as one command text.
        /// </summary>
        public void Insert_sql(DataTable dic, Dictionary<string, string> dics, IRDBHelper SqlHelper, string Table)
        {
            StringBuilder ss = new StringBuilder();
            foreach (var d in dics)
            {
                // Builds ",a,b" from the column names; Substring(1) later removes the leading
                // comma.
                ss.Append("," + d.Key);
            }
            int count = 0;
            StringBuilder insertSql = new StringBuilder();
            StringBuilder insertBatchSql = new StringBuilder();
            StringBuilder insert = new StringBuilder();
            int c1 = dic.Rows.Count;
            foreach (DataRow row in dic.Rows)
            {
                count++;
                StringBuilder v = new StringBuilder();
                foreach (var d in dics)
                {
                    // A blank or whitespace-only value is stored as NULL instead of an empty
                    // string.
                    if (row[d.Key].ToString().Trim() == "")
                    {
                        v.Append(",null");
                    }
                    else
                    {
                        //单引号对sql语句影响,制表符换行符空格影响sqlite3数据库
                        v.Append(",'" + row[d.Key].ToString().Trim().Replace("'", "''").Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "") + "'");
                    }
                }


                // Each statement ends with a semicolon so that many of them can be joined into one
                // command text.
                insertSql.Append(string.Format("insert into " + Table + "({0})values({1});", ss.ToString().Substring(1), v.ToString().Substring(1)));
                // c1 holds the rows still to send. Under 10,000 rows, statements build up in
                // insert and are sent once the last row is reached. For example, with 25,000 rows,
                // rows 1–10,000 and 10,001–20,000 go as full batches, leaving c1 at 5,000. The
                // last 5,000 rows then take this branch and are sent when count reaches 5,000.
                if (c1 < 10000)
                {
                    if (count < c1)
                    {
                        insert.Append(insertSql.ToString());
                        insertSql.Clear();
                    }
                    else if (count == c1)
                    {
                        insert.Append(insertSql.ToString());
                        int r = SqlHelper.ExecuteNonQuery(insert.ToString(), CommandType.Text);
                        // A negative result from the helper ends the method quietly, without
                        // sending the remaining rows.
                        if (r < 0 && insert.ToString() != "") return;
                    }
                }
                else
                {
                    // With 10,000 or more rows left, statements collect here until count reaches
                    // 10,000.
                    insertBatchSql.Append(insertSql.ToString());
                    insertSql.Clear();
                }
                // count is reset to zero after each batch, so this fires once per full batch. With
                // exactly 10,000 rows, it sends everything and leaves c1 at 0.
                if (count == 10000)
                {
                    try
                    {
                        int r = SqlHelper.ExecuteNonQuery(insertBatchSql.ToString(), CommandType.Text);
                        if (r < 0 && insertBatchSql.ToString() != "") return;
                        insertSql.Clear();
                        insertBatchSql.Clear();

                        // Subtracting the sent rows lets the remaining rows fall into the
                        // under-10,000 branch once fewer than 10,000 are left.
                        c1 = c1 - count;
                        count = 0;
                    }
                    catch (Exception ex)
                    {

                        // Only the message is passed on; the original exception type is not.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Forces a collection after each full batch, after the large SQL strings
                        // have been cleared.
                        GC.Collect();
                    }
                }
            }
        }
        #endregion
    }
}
