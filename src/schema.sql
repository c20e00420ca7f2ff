-- The hospital's appointment database (PostgreSQL), as the CAS layer reads it.
-- A "to" time is the start of the last slot it covers; HHmm numbers are computed from the times.
create table if not exists hospital (
    ho_code varchar(10) primary key,
    ho_name varchar(100) not null,
    ho_central boolean not null default false,
    mhn_maxfutureappointdays int,                  -- how many days ahead the portal books
    mhn_appperportaluser int not null default 1    -- appointments one portal user may hold with a doctor on one day
);
create table if not exists hospital_settings (
    hs_ftpimagepath varchar(200) not null,
    hs_webimagepath varchar(200) not null
);
create table if not exists doctor (
    do_code varchar(10) primary key,
    doc_name varchar(100) not null,
    doc_speciality varchar(100) not null,
    doc_teleconsult char(1) not null default 'N',
    doc_noncon varchar(40),                        -- non-consulting weekdays, e.g. 'SUN,SAT'
    doc_appperportaluser int,                      -- overrides the hospital's per-user limit
    doc_imagepath varchar(200),
    doc_profile text
);
create table if not exists consult_session (
    cs_code varchar(10) primary key,
    ho_code varchar(10) not null references hospital,
    do_code varchar(10) not null references doctor,
    csc_desc varchar(100),
    csn_stime time not null,
    csn_etime time not null,
    ssn_advbook int not null default 0,            -- tokens open for booking
    ssn_max int,                                   -- tokens in all
    ssn_inettoken int,                             -- tokens the portal books
    ssn_advstep int,
    ssn_inetstart int,
    ssn_duration int,                              -- minutes a token
    dod_con_start time                             -- the doctor's consultation start, when not the session's
);
create table if not exists schedule (
    sch_code varchar(10) primary key,
    ho_code varchar(10) not null references hospital,
    do_code varchar(10) not null references doctor,
    sch_title varchar(100),
    opdc_code varchar(10),
    sch_fromdate date not null,
    sch_todate date not null,
    sch_days varchar(40),                          -- weekdays it applies, e.g. 'MON,WED'; null for every day
    sch_fromtime time not null,
    sch_totime time not null,
    sch_slotduration int not null,
    sch_breakstart time,
    sch_breakend time
);
create table if not exists appointment (
    apbk_slno serial primary key,
    apbk_hocode varchar(10) not null references hospital,
    apbk_doctorcode varchar(10) not null references doctor,
    apbk_appdate date not null,
    apbk_appfrom time not null,
    apbk_appto time not null,
    apbk_sessioncode varchar(10),
    apbk_apptoken int,
    apbk_ptno varchar(20),
    apbk_ptname varchar(100) not null,
    apbk_portaluser varchar(50),
    apbk_appcancel char(1) not null default 'N',
    apbk_appremarks varchar(200)
);
create table if not exists holiday (
    ho_code varchar(10) not null references hospital,
    hod_date date not null,
    hoc_desc varchar(100)
);
create table if not exists doctor_leave (
    do_code varchar(10) not null references doctor,
    cs_code varchar(10) not null references consult_session,
    dl_date date not null,
    doc_remarks varchar(200)
);
create table if not exists app_block (
    ho_code varchar(10) not null references hospital,
    do_code varchar(10) not null references doctor,
    cs_code varchar(10),
    ab_date date not null,
    ab_appfrom time,
    ab_appto time,
    apn_fromtoken int,
    apn_totoken int
);
create table if not exists portal_message (
    pm_key varchar(50) primary key,
    pm_text text not null
);
create table if not exists patient (
    pt_no varchar(20) primary key,
    pt_name varchar(100) not null,
    pt_photo varchar(200)
);
