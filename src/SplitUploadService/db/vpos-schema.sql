-- The POS database (SQL Anywhere, owner DBA): the tables and columns that the service's code uses.
-- stubs/start.sh loads this file into the database stand-in through its SQL Anywhere proxy.

-- outgoing messages (uploaded to the cloud) and their history
CREATE TABLE DBA.t_out_csmsg (
    oc_id BIGINT DEFAULT AUTOINCREMENT PRIMARY KEY,
    oc_data TEXT NOT NULL,
    oc_create_time TIMESTAMP,
    oc_execute_time TIMESTAMP,
    oc_status CHAR(1),
    oc_err_msg VARCHAR(255),
    oc_table VARCHAR(50),
    oc_bin_col VARCHAR(50)
);

CREATE TABLE DBA.t_out_csmsg_bkup (
    ob_id BIGINT PRIMARY KEY,
    ob_req_id VARCHAR(20),
    ob_status CHAR(1),
    ob_table VARCHAR(50),
    ob_bin_col VARCHAR(50),
    ob_data TEXT,
    ob_create_time TIMESTAMP,
    ob_execute_time TIMESTAMP,
    ob_err_msg VARCHAR(225)
);

-- incoming messages (sent by the cloud to be run here)
CREATE TABLE DBA.t_in_csmsg (
    ic_id BIGINT DEFAULT AUTOINCREMENT PRIMARY KEY,
    ic_data TEXT,
    ic_create_time TIMESTAMP,
    ic_execute_time TIMESTAMP,
    ic_complete_time TIMESTAMP,
    ic_store_id INTEGER,
    ic_status CHAR(1),
    ic_msg TEXT
);

CREATE TABLE DBA.t_csmsg_setting (
    cs_store_id INTEGER PRIMARY KEY,
    cs_default_status CHAR(1),
    cs_trigger_on CHAR(1)
);

CREATE TABLE DBA.t_upld_error (
    ue_id BIGINT DEFAULT AUTOINCREMENT PRIMARY KEY,
    ue_data TEXT,
    ue_create_time TIMESTAMP,
    ue_execute_time TIMESTAMP,
    ue_status CHAR(1),
    ue_table VARCHAR(20),
    ue_cloud_id BIGINT,
    ue_err_msg VARCHAR(225)
);

CREATE TABLE DBA.t_item_media (
    md_code VARCHAR(20),
    md_type INTEGER,
    md_pic LONG BINARY,
    PRIMARY KEY (md_code, md_type)
);

CREATE TABLE DBA.t_company (
    co_loc INTEGER
);

-- sales
CREATE TABLE DBA.paytype (
    sale_order_no VARCHAR(20),
    station INTEGER,
    cashier_no INTEGER,
    order_date DATE,
    PRIMARY KEY (sale_order_no, station)
);

-- wholesale
CREATE TABLE DBA.t_invoice_lst (
    inv_id BIGINT,
    PRIMARY KEY (inv_id)
);

CREATE TABLE DBA.t_item_lot (
    lot_no NUMERIC(14,4),
    lot_adj_fl VARCHAR(50),
    lot_asm_item VARCHAR(50),
    lot_hold VARCHAR(50),
    lot_item VARCHAR(50),
    lot_vdr_no VARCHAR(50),
    updt_time TIMESTAMP,
    lot_asm_lot NUMERIC(14,4),
    lot_aval NUMERIC(14,4),
    lot_cost NUMERIC(14,4),
    lot_qty NUMERIC(14,4),
    lot_remain NUMERIC(14,4),
    lot_date TIMESTAMP,
    lot_exp_date TIMESTAMP,
    lot_sug_sale_dt TIMESTAMP,
    PRIMARY KEY (lot_no, lot_item)
);

CREATE TABLE DBA.t_item_prc_lvl (
    pl_pcode VARCHAR(50),
    pl_s_prc NUMERIC(14,4),
    pl_b_prc NUMERIC(14,4),
    pl_pct_ref NUMERIC(14,4),
    pl_lvl INTEGER,
    pl_bulk_fl VARCHAR(50),
    pl_calc_type VARCHAR(50),
    PRIMARY KEY (pl_pcode, pl_lvl)
);

CREATE TABLE DBA.t_measure_dsc (
    mes_dsc VARCHAR(50),
    mes_short_dsc VARCHAR(50),
    PRIMARY KEY (mes_dsc)
);

CREATE TABLE DBA.prodtable (
    p_code VARCHAR(50),
    barcode VARCHAR(50),
    item_no VARCHAR(50),
    proname VARCHAR(50),
    cpronam VARCHAR(50),
    item_brand INTEGER,
    item_fob VARCHAR(50),
    item_cost NUMERIC(14,4),
    pk_wt NUMERIC(14,4),
    p1 NUMERIC(14,4),
    p2 NUMERIC(14,4),
    p3 NUMERIC(14,4),
    vdr_p_code VARCHAR(50),
    p1_b NUMERIC(14,4),
    p2_b NUMERIC(14,4),
    p3_b NUMERIC(14,4),
    pkg_display VARCHAR(50),
    pkg_dsc VARCHAR(50),
    item_pk_ct INTEGER,
    item_dsc VARCHAR(50),
    def_loc INTEGER,
    pkg_ct INTEGER,
    pkg_3_dim INTEGER,
    sale_tax VARCHAR(50),
    amt_type VARCHAR(50),
    base_ct NUMERIC(14,4),
    active_fl VARCHAR(50),
    item_type VARCHAR(50),
    min_price NUMERIC(14,4),
    smart_link VARCHAR(50),
    cat_no INTEGER,
    item_gw NUMERIC(14,4),
    PRIMARY KEY (p_code)
);

CREATE TABLE DBA.t_quote_lst (
    qo_id BIGINT DEFAULT AUTOINCREMENT,
    qo_no BIGINT,
    qo_date TIMESTAMP,
    qo_cust_no VARCHAR(50),
    qo_cleared_fl VARCHAR(50),
    qo_expire_date TIMESTAMP,
    qo_ref VARCHAR(50),
    qo_tax_rate NUMERIC(14,4),
    qo_tax_amt NUMERIC(14,4),
    qo_total NUMERIC(14,4),
    qo_memo VARCHAR(50),
    qo_sales_no INTEGER,
    qo_cmr_nm VARCHAR(50),
    qo_cmr_cnm VARCHAR(50),
    qo_cmr_addr VARCHAR(50),
    qo_cmr_city VARCHAR(50),
    qo_cmr_st VARCHAR(50),
    qo_cmr_zip VARCHAR(50),
    qo_loc INTEGER,
    qo_map_loc VARCHAR(50),
    updt_time TIMESTAMP,
    qo_delvy_date TIMESTAMP,
    qo_shp_nm VARCHAR(50),
    qo_shp_cnm VARCHAR(50),
    qo_shp_addr VARCHAR(50),
    qo_shp_city VARCHAR(50),
    qo_shp_st VARCHAR(50),
    qo_shp_zip VARCHAR(50),
    qo_ship_via INTEGER,
    upld_time TIMESTAMP,
    PRIMARY KEY (qo_id)
);

CREATE TABLE DBA.t_quote_detail (
    qo_id BIGINT,
    qo_entry_no INTEGER,
    qo_qty_per_case INTEGER,
    qo_entry_lnk INTEGER,
    qo_auth_fl INTEGER,
    qo_prc_lvl INTEGER,
    qo_rate NUMERIC(14,4),
    qo_qty NUMERIC(14,4),
    qo_3_dim NUMERIC(14,4),
    qo_wg NUMERIC(14,4),
    qo_org_rate NUMERIC(14,4),
    qo_org_qty NUMERIC(14,4),
    qo_inv_rate NUMERIC(14,4),
    qo_inv_qty NUMERIC(14,4),
    qo_msp NUMERIC(14,4),
    qo_pcode VARCHAR(15),
    qo_item_nm VARCHAR(50),
    qo_item_dsc VARCHAR(50),
    qo_unit_pkg VARCHAR(30),
    qo_tax_fl VARCHAR(1),
    qo_pkg_dsc VARCHAR(30),
    qo_sp_fl VARCHAR(1),
    qo_item_type VARCHAR(1),
    qo_item_no VARCHAR(15),
    qo_retail_type VARCHAR(1),
    qo_item_memo VARCHAR(50),
    PRIMARY KEY (qo_id)
);

CREATE TABLE DBA.t_ship_via (
    sh_via_no INTEGER,
    sh_plvl_id INTEGER,
    sh_via_name VARCHAR(20),
    sh_via_desc VARCHAR(35),
    sh_via_addr VARCHAR(50),
    sh_via_city VARCHAR(30),
    sh_via_state VARCHAR(2),
    sh_via_zip VARCHAR(10),
    sh_via_cntct VARCHAR(15),
    sh_via_phone VARCHAR(15),
    PRIMARY KEY (sh_via_no)
);

CREATE TABLE DBA.t_cmr_statement (
    cs_id INTEGER DEFAULT AUTOINCREMENT,
    cs_cmr VARCHAR(50),
    cs_type VARCHAR(50),
    cs_tran_no VARCHAR(50),
    cs_date TIMESTAMP,
    cs_due_date TIMESTAMP,
    cs_total NUMERIC(14,4),
    cs_paid NUMERIC(14,4),
    PRIMARY KEY (cs_id)
);

CREATE TABLE DBA.t_brand_lst (
    bnd_id INTEGER,
    bnd_name VARCHAR(50),
    bnd_dsc VARCHAR(50),
    bnd_origin INTEGER,
    bnd_code VARCHAR(50),
    PRIMARY KEY (bnd_id)
);

CREATE TABLE DBA.t_item_category (
    cat_no INTEGER,
    cat_name VARCHAR(50),
    cat_display VARCHAR(50),
    cat_child VARCHAR(50),
    cat_order INTEGER,
    cat_parent INTEGER,
    cat_pathkey VARCHAR(50),
    PRIMARY KEY (cat_no)
);

CREATE TABLE DBA.client (
    ccode VARCHAR(10),
    cust_active VARCHAR(1),
    cust_unlimit_fl VARCHAR(1),
    ename VARCHAR(50),
    cname VARCHAR(50),
    addr VARCHAR(50),
    city VARCHAR(30),
    stat VARCHAR(5),
    zip VARCHAR(10),
    tele VARCHAR(15),
    clt_type VARCHAR(1),
    cust_bill_nm VARCHAR(50),
    cust_cntct VARCHAR(20),
    cust_alt_cntct VARCHAR(20),
    cust_alt_phn VARCHAR(15),
    cust_fax VARCHAR(15),
    cust_term INTEGER,
    cust_credit_limit NUMERIC(12,2),
    cust_taxable VARCHAR(1),
    cust_email VARCHAR(50),
    cust_resale_no VARCHAR(15),
    cust_shp_nm VARCHAR(50),
    cust_shp_addr VARCHAR(50),
    cust_shp_city VARCHAR(30),
    cust_shp_state VARCHAR(2),
    cust_shp_zip VARCHAR(10),
    cust_sales_no INTEGER,
    bill_cnm VARCHAR(50),
    shp_cnm VARCHAR(50),
    ctry_nm VARCHAR(40),
    cust_shp_ctry VARCHAR(40),
    cust_hold VARCHAR(1),
    cust_extra_date TIMESTAMP,
    cust_extra_1 VARCHAR(10),
    cust_extra_2 VARCHAR(15),
    ship_via INTEGER,
    max_overdue_dt INTEGER,
    max_overdue_amt NUMERIC(14,2),
    cust_memo VARCHAR(255),
    price_grp_id INTEGER,
    cust_fed_no VARCHAR(15),
    cust_fed_state VARCHAR(2),
    cust_fed_expy TIMESTAMP,
    cust_resale_state VARCHAR(2),
    cust_resale_expy TIMESTAMP,
    cust_lz_no VARCHAR(30),
    status_code NUMERIC(8,0),
    cmr_race NUMERIC(8,0),
    updt_time TIMESTAMP,
    cust_email_2 VARCHAR(50),
    crt_time TIMESTAMP,
    PRIMARY KEY (ccode)
);

CREATE TABLE DBA.t_summit_data_out (
    do_id NUMERIC(14,4),
    do_type INTEGER,
    do_key VARCHAR(50),
    do_crt_time TIMESTAMP,
    PRIMARY KEY (do_id)
);

CREATE TABLE DBA.t_empl_profile (
    empl_no INTEGER,
    empl_first_nm VARCHAR(20),
    empl_last_nm VARCHAR(20),
    empl_ss_no VARCHAR(9),
    empl_status VARCHAR(1),
    empl_address VARCHAR(50),
    empl_city VARCHAR(50),
    empl_zip VARCHAR(10),
    empl_phone VARCHAR(10),
    empl_state VARCHAR(2),
    empl_sex VARCHAR(1),
    empl_salary_type VARCHAR(1),
    empl_remark VARCHAR(50),
    empl_alt_phone VARCHAR(10),
    empl_mi VARCHAR(1),
    empl_brief_nm VARCHAR(20),
    empl_pay_id VARCHAR(15),
    empl_login_id VARCHAR(20),
    empl_lbl VARCHAR(10),
    empl_cms_fl VARCHAR(1),
    empl_salary NUMERIC(8,2),
    empl_cms_rt NUMERIC(8,2),
    empl_dep_id INTEGER,
    empl_posit_id INTEGER,
    empl_start_dt TIMESTAMP,
    empl_end_dt TIMESTAMP,
    PRIMARY KEY (empl_no)
);


-- a transaction's other tables, and the day reports (fix missing transactions)
CREATE TABLE DBA.t_trn_detail (sale_order_no VARCHAR(20), entry_no INTEGER, station INTEGER, p_code VARCHAR(20), PRIMARY KEY (sale_order_no, entry_no, station));
CREATE TABLE DBA.t_pccw_trns (pccw_no INTEGER, pccw_station INTEGER, pccw_stn INTEGER, pccw_tran_id VARCHAR(20), PRIMARY KEY (pccw_no, pccw_station));
CREATE TABLE DBA.t_pos_tender (pt_auto_id INTEGER PRIMARY KEY, pt_stn_no INTEGER, pt_trn_no VARCHAR(20));
CREATE TABLE DBA.t_pos_payment (pp_no INTEGER PRIMARY KEY, pp_station INTEGER, pp_trn_no VARCHAR(20));
CREATE TABLE DBA.t_pos_tax_info (ti_trn_no VARCHAR(20), ti_stn INTEGER, ti_grp_no INTEGER, PRIMARY KEY (ti_trn_no, ti_stn, ti_grp_no));
CREATE TABLE DBA.t_loty_trns (lt_trn_no VARCHAR(20), lt_station INTEGER, PRIMARY KEY (lt_trn_no, lt_station));
CREATE TABLE DBA.t_cmr_deposit (dpt_trn_no INTEGER PRIMARY KEY, dpt_cmpl_stn INTEGER, dpt_cmpl_trn VARCHAR(20), dpt_stn_no INTEGER, dpt_trn_code VARCHAR(20));
CREATE TABLE DBA.t_pos_coupon (cu_idx INTEGER PRIMARY KEY, cu_station INTEGER, cu_trn VARCHAR(20));
CREATE TABLE DBA.t_pos_ticket (pt_id INTEGER PRIMARY KEY, pt_station INTEGER, pt_trn VARCHAR(20));
CREATE TABLE DBA.t_pos_subcharge (ps_trn_no VARCHAR(20), ps_stn INTEGER, ps_id INTEGER, PRIMARY KEY (ps_trn_no, ps_stn, ps_id));
CREATE TABLE DBA.t_sales_commission (cms_id INTEGER PRIMARY KEY, cms_stn INTEGER, cms_trn_no VARCHAR(20));
CREATE TABLE DBA.t_pos_rewards_issued (pri_code VARCHAR(20) PRIMARY KEY, pri_i_trn VARCHAR(22), pri_r_trn VARCHAR(22));
CREATE TABLE DBA.t_parking_voucher (pv_id INTEGER PRIMARY KEY, pv_trn_no VARCHAR(22));
CREATE TABLE DBA.t_cleanup_trn (cu_item VARCHAR(20), cu_date DATE, cu_loc INTEGER, cu_trn_type CHAR(1), cu_qty NUMERIC(14,4), cu_sett_qty NUMERIC(14,4),
    cu_amt NUMERIC(14,4), cu_cost NUMERIC(14,4), PRIMARY KEY (cu_item, cu_date, cu_loc, cu_trn_type));
CREATE TABLE DBA.t_stn_sum_rpt (ss_stn INTEGER, ss_date DATE, ss_amt NUMERIC(14,4), PRIMARY KEY (ss_stn, ss_date));
CREATE TABLE DBA.t_dept_sales_rpt (dsr_dep_id INTEGER, dsr_date DATE, dsr_amt NUMERIC(14,4), PRIMARY KEY (dsr_dep_id, dsr_date));
