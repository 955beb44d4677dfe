-- MW_Household: the ledger database (T-SQL for SQL Server)
create table TBL_MoneyType (
    idx int primary key,
    MoneyType nvarchar(10)
);
insert into TBL_MoneyType values (1, N'入金');
insert into TBL_MoneyType values (2, N'出金');

create table TBL_Category (
    idx int identity(1,1) primary key,
    moneytype int,
    category nvarchar(50),
    ParentsIdx bigint
);

create table TBL_AccountBook (
    idx int identity(1,1) primary key,
    moneytype int,
    category int,
    moneyday nvarchar(8),
    contents nvarchar(200),
    money money
);
