-- dborder for the SQL Server stand-in, on PostgreSQL: the site's own login and its one table.
CREATE ROLE sa LOGIN PASSWORD 'YOUR_DB_PASSWORD';
CREATE DATABASE dborder OWNER sa;
\connect dborder
SET ROLE sa;
CREATE TABLE t_order_del (
    id serial PRIMARY KEY,
    userName varchar(50),
    userMobile varchar(20),
    userTel varchar(20),
    userAddress varchar(200),
    userIp varchar(40),
    orderTime timestamp NOT NULL DEFAULT now(),
    product varchar(100),
    quantity int,
    remark varchar(200),
    serverIp varchar(40)
);
