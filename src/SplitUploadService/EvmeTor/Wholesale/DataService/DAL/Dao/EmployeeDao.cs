/*
 * Finds an employee in DBA.t_empl_profile by full display name, returning either just the employee
 * number or the whole row.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class EmployeeDao : WholesaleDao<Employee>
    {
        public int? GetIdBySalesName(string salesman)
        {
            var param = new Dictionary<string, Object>();
            param["args"] = salesman;

            // The argument must equal the trimmed first name, one space and the trimmed last name.
            // First " Ann " and last "Lee" match only "Ann Lee", because the argument itself is
            // not trimmed.
            var sql = "select empl_no from dba.t_empl_profile where ( Trim(empl_first_nm)+' '+ Trim(empl_last_nm) )  = ?";
            var obj= QuerySingle(sql, param);
            // The result is null when QuerySingle returns no row.
            return obj?.EmplNo;
        }
        public Employee FindBySalesName(string salesman)
        {
            var param = new Dictionary<string, Object>();
            param["args"] = salesman;

            var sql = "SELECT * FROM DBA.t_empl_profile WHERE ( Trim(empl_first_nm)+' '+ Trim(empl_last_nm) )  = ?";
            return QuerySingle(sql, param);
        }
    }
}
