-- The error registry: tables, and one schema for each package that src/main.cs calls.

create table dev_tech (
    id bigserial primary key
);

create table dev_tech_file (
    id bigserial primary key,
    file_text text,
    date_log varchar(4000)
);

create table dev_tech_err (
    id bigserial primary key,
    ref_dev_tech bigint references dev_tech,
    text_err varchar,
    cnt_err bigint,
    ref_dev_tech_file bigint references dev_tech_file,
    app varchar(2000)
);

create table dev_tech_proper (
    match_percent varchar(4000)
);
insert into dev_tech_proper (match_percent) values ('80');

create table dev_tech_regexp (
    id bigserial primary key,
    regexp_patern varchar
);
insert into dev_tech_regexp (regexp_patern) values ('[0-9]+');

create schema z$dev_tech_proper_i;
create schema z$dev_tech_regexp_i;
create schema z$dev_tech_err_i;
create schema z$dev_tech_file_i;

create procedure z$dev_tech_proper_i.getTechProperty(out pMatchPercent varchar)
language plpgsql as $$
begin
    select match_percent into pMatchPercent from dev_tech_proper;
end $$;

-- Walks the patterns by id: each call gives the first one from pIdForSearch on and moves past it.
create procedure z$dev_tech_regexp_i.getListRegexp(inout pIdForSearch bigint, out pRegexpPatern varchar, out pIsEnd varchar)
language plpgsql as $$
declare
    r dev_tech_regexp;
begin
    select * into r from dev_tech_regexp where id >= pIdForSearch order by id limit 1;
    if found then
        pIdForSearch := r.id + 1;
        pRegexpPatern := r.regexp_patern;
        pIsEnd := '1';
    else
        pIsEnd := '0';
    end if;
end $$;

-- The same walk over the recorded errors, giving each one's code and text.
create procedure z$dev_tech_err_i.getListTechDebtErr(inout pIdForSearch bigint, out pRefDevTech bigint, out pTextErr varchar, out pIsEnd varchar)
language plpgsql as $$
declare
    r dev_tech_err;
begin
    select * into r from dev_tech_err where id >= pIdForSearch order by id limit 1;
    if found then
        pIdForSearch := r.id + 1;
        pRefDevTech := r.ref_dev_tech;
        pTextErr := r.text_err;
        pIsEnd := '1';
    else
        pIsEnd := '0';
    end if;
end $$;

create procedure z$dev_tech_file_i.saveFile(pFile text, pDateLog varchar, out pRefTechFile bigint)
language plpgsql as $$
begin
    insert into dev_tech_file (file_text, date_log) values (pFile, pDateLog) returning id into pRefTechFile;
end $$;

-- A NULL code makes a new known error, whose id becomes the code; the error is recorded under the code.
create procedure z$dev_tech_err_i.addTechDebtErr(inout pRefDevTech bigint, pCntErr bigint, pTextErr varchar, pRefDevTechFile bigint, pApp varchar)
language plpgsql as $$
begin
    if pRefDevTech is null then
        insert into dev_tech default values returning id into pRefDevTech;
    end if;
    insert into dev_tech_err (ref_dev_tech, text_err, cnt_err, ref_dev_tech_file, app)
    values (pRefDevTech, pTextErr, pCntErr, pRefDevTechFile, pApp);
end $$;
