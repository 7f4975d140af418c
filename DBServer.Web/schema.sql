-- The PeopleDemo database: a table per EdmEntityType, a column per scalar property.
CREATE TABLE IF NOT EXISTS "Person" (
    "Id" serial PRIMARY KEY,
    "FirstName" varchar(50) NOT NULL,
    "LastName" varchar(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS "Contact" (
    "Id" serial PRIMARY KEY,
    "PersonId" int NOT NULL,
    "Phone" varchar(50) NOT NULL,
    "Address" varchar(50) NOT NULL,
    CONSTRAINT "FK_Contact_Person" FOREIGN KEY ("PersonId") REFERENCES "Person" ("Id")
);
