-- Torvoza 零售付款方式 schema (PostgreSQL); names keep their case and are double-quoted.
CREATE TABLE "RetailPayment" (
    "PaymentID" varchar(20) PRIMARY KEY,
    "PaymentName" varchar(50),
    "SetDefault" boolean DEFAULT false,
    "NotInCome" boolean DEFAULT false,
    "ReturnChange" boolean DEFAULT false,
    "ExchangeRate" numeric(18, 4),
    "NoIntegral" boolean DEFAULT false,
    "NoSPromo" boolean DEFAULT false,
    "IsTokenCoil" boolean DEFAULT false,
    "IsAddValue" boolean DEFAULT false,
    "IsIntegral" boolean DEFAULT false,
    "IsRestoreDpPrice" boolean DEFAULT false,
    "BankCard" boolean DEFAULT false,
    "IsSubscriptionCF" boolean DEFAULT false,
    "PaymentPlatformID" integer,
    "SortID" integer
);

CREATE TABLE "DictPaymentPlatform" (
    "PaymentPlatformID" integer PRIMARY KEY,
    "PaymentPlatformName" varchar(50) NOT NULL
);
INSERT INTO "DictPaymentPlatform" VALUES (107, 'Fabrikam代用券'), (316, '抖音券计收入'), (317, '抖音券不计收入');

-- 收银单的付款
CREATE TABLE "CheckPay" (
    "CheckNo" varchar(30) NOT NULL,
    "PaymentID" varchar(20) NOT NULL,
    "Amount" numeric(18, 2) NOT NULL
);

CREATE TABLE "LogData" (
    "LogID" serial PRIMARY KEY,
    "LogType" integer,
    "FileName" varchar(100),
    "ModuleName" varchar(50),
    "Operate" varchar(50),
    "BillNo" varchar(50),
    "Remark" varchar(200),
    "UserID" varchar(20),
    "LogTime" timestamp NOT NULL DEFAULT now()
);

CREATE TABLE "LogDataDetail" (
    "LogID" integer NOT NULL REFERENCES "LogData",
    "TableName" varchar(50),
    "BillNo" varchar(50),
    "ItemName" varchar(50),
    "OldValue" text,
    "NewValue" text
);

CREATE TABLE "AccessRight" (
    "UserID" varchar(20),
    "ModuleName" varchar(50),
    "RightName" varchar(50),
    PRIMARY KEY ("UserID", "ModuleName", "RightName")
);
