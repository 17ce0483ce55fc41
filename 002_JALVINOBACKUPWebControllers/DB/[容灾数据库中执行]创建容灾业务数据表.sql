-- 在客户端的容灾数据库中执行：创建容灾业务数据表
CREATE TABLE IF NOT EXISTS t_vip_savcard (
    cardno varchar(50) PRIMARY KEY,
    vipno varchar(50),
    balance numeric(18, 2),
    status varchar(10),
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_savcard_spec (
    cardno varchar(50),
    counterno varchar(50),
    balance numeric(18, 2),
    updatetime timestamp,
    PRIMARY KEY (cardno, counterno)
);
CREATE TABLE IF NOT EXISTS t_tend_luggage (
    flowno varchar(50) PRIMARY KEY,
    vipno varchar(50),
    goodsname varchar(100),
    status varchar(10),
    flowtime timestamp,
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_giftcert (
    certno varchar(50) PRIMARY KEY,
    vipno varchar(50),
    amount numeric(18, 2),
    status varchar(10),
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_certbags (
    bagno varchar(50) PRIMARY KEY,
    vipno varchar(50),
    status varchar(10),
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_certbags_flow (
    flowno varchar(50) PRIMARY KEY,
    bagno varchar(50),
    operation varchar(20),
    flowtime timestamp,
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_stored (
    storedno varchar(50) PRIMARY KEY,
    vipno varchar(50),
    goodsname varchar(100),
    qty integer,
    status varchar(10),
    updatetime timestamp
);
CREATE TABLE IF NOT EXISTS t_vip_info (
    vipno varchar(50) PRIMARY KEY,
    vipname varchar(50),
    mobile varchar(20),
    updatetime timestamp
);
