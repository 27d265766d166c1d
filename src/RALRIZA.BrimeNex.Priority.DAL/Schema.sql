-- BrimeNex Priority database. PostgreSQL stands in here for the SQL Server of the original service.
CREATE TABLE Customers
(
    Id            serial PRIMARY KEY,
    subscrid      varchar(50) NOT NULL,
    IsNewCustomer int NOT NULL DEFAULT 1,
    lastupdated   timestamp NOT NULL DEFAULT now(),
    QuotaMinuts   int NOT NULL DEFAULT 0
);

-- The calls that the report sums: minutes to debit per call.
CREATE TABLE Calls
(
    Id          serial PRIMARY KEY,
    CustomerId  int NOT NULL REFERENCES Customers (Id),
    CallDate    timestamp NOT NULL,
    TimeToDebit numeric(12, 2) NOT NULL
);

CREATE TABLE PriorityCustomers
(
    Id                     int PRIMARY KEY REFERENCES Customers (Id),
    AvailabilityCode       int NOT NULL,
    AvailabilityLevel      int NOT NULL,
    WasSiteCheckedManually boolean NOT NULL,
    PriorityContractId     int NOT NULL,
    LastChange             timestamp NOT NULL
);

CREATE TABLE PriorityCustomersHistory
(
    HistoryId              serial PRIMARY KEY,
    Id                     int NOT NULL REFERENCES Customers (Id),
    AvailabilityCode       int NOT NULL,
    AvailabilityLevel      int NOT NULL,
    WasSiteCheckedManually boolean NOT NULL,
    PriorityContractId     int NOT NULL,
    LastChange             timestamp NOT NULL
);
