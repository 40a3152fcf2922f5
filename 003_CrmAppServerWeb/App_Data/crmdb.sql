-- CRM database schema (MariaDB/MySQL form) for CrmAppServerWeb.
-- One table per table that the SQL in 002_BravaLia / 003_CrmAppServerWeb reads or writes, with the
-- columns that SQL names. Types follow how the code reads and writes each column.
-- Server settings: lower_case_table_names=1 (the code names some tables in lower or mixed case).
SET NAMES utf8mb4;

CREATE TABLE IF NOT EXISTS `ALIPAY_CARDTEMPLATE` (
  `TEMPLATEID` varchar(200),
  `HYKTYPE` int,
  `FROMSOURE` varchar(200),
  `APPID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BFSYS_APPS` (
  `APPNAME` varchar(200),
  `APPURL` varchar(2000),
  `APPKEY` varchar(200),
  `APPSECRET` varchar(200),
  `ADDITIONAL` varchar(2000),
  `SYSID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQDEF` (
  `BMQMC` varchar(200),
  `BMQID` int,
  `YHQID` int,
  `LOGO` varchar(2000),
  `BJ_JEZH` int,
  `PIC` varchar(2000),
  `BMQFFGZID` int,
  `SYSM` varchar(2000),
  `LX` int,
  `LMSHID` int,
  `YQXZ` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD` (
  `KSRQ` datetime,
  `JSRQ` datetime,
  `NAME` varchar(200),
  `BMQID` int,
  `CXID` int,
  `QKSRQ` datetime,
  `QJSRQ` datetime,
  `QYXQTS` int,
  `LBBJ` int,
  `BJ_BUY` int,
  `MDID` int,
  `JLBH` int,
  `PUBLICID` int,
  `STATUS` int,
  `TITLE` varchar(2000),
  `DESCRIBE` varchar(2000),
  `IMG` varchar(2000),
  `BMQFFGZID` int,
  `URL` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD_GZSJ` (
  `BMQID` int,
  `CXID` int,
  `ZXJLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD_LB` (
  `LBID` int,
  `NAME` varchar(200),
  `BMQFFGZID` int,
  `IMG` varchar(2000),
  `LOGO` varchar(2000),
  `GMJE` int,
  `ENDTIME` datetime,
  `SYFW` varchar(200),
  `SYXQ` varchar(200),
  `LQXZ` varchar(200),
  `JLBH` int,
  `TITLE` varchar(2000),
  `DESCRIBE` varchar(2000),
  `IMG2` varchar(2000),
  `URL` varchar(2000),
  `MZJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD_LB_CRM` (
  `SYFW` varchar(200),
  `BMQFFGZID` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD_MZ` (
  `MZJE` decimal(16,2),
  `NAME` varchar(200),
  `BMQFFGZID` int,
  `IMG` varchar(2000),
  `GMJE` int,
  `SBID` int,
  `ENDTIME` datetime,
  `SYFW` varchar(200),
  `SYXQ` datetime,
  `LQXZ` varchar(200),
  `CONTENT` varchar(2000),
  `JLBH` int,
  `LOGO` varchar(2000),
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFDYD_MZ_CRM` (
  `SYFW` varchar(200),
  `BMQFFGZID` int,
  `MZJE` decimal(16,2),
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFGZ` (
  `GZMC` varchar(200),
  `XZCS` int,
  `XZCS_R` int,
  `XZCS_HY` int,
  `XZCS_HY_T` int,
  `XZTS` varchar(200),
  `XZTS_R` varchar(200),
  `XZTS_HY` varchar(200),
  `XZTS_HY_T` varchar(200),
  `YQXZ` varchar(200),
  `BMQFFGZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFXZ` (
  `FFSL` int,
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2),
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQFFXZ_HY` (
  `FFSL` int,
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2),
  `RQ` datetime,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQGZDEF_CRM` (
  `BMQFFGZID` int,
  `LBBJ` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQLBDEF` (
  `LBMC` varchar(200),
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQLBDEFITEM` (
  `BMQID` int,
  `MZJE` decimal(16,2),
  `BMQFFGZID` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQYCZZDYD` (
  `JSSJ` datetime,
  `JLBH` int,
  `PUBLICID` int,
  `STATUS` int,
  `KSSJ` datetime,
  `MDID` int,
  `CXID` int,
  `RZMDID` int,
  `KQSJ` varchar(200),
  `JSKQ` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQYCZZDYD_BMQ` (
  `PAYMONEY` int,
  `BMQID` int,
  `MZJE` decimal(16,2),
  `ENDDATE` datetime,
  `LIMIT` varchar(200),
  `LIMITCONTENT` text,
  `JSMC` varchar(200),
  `IMG` text,
  `LIMIT_HY` int,
  `LIMITCONTENT_HY` text,
  `HDJS` text,
  `GZSM` varchar(2000),
  `SHOWNAME` varchar(200),
  `LIMIT_DAY` int,
  `LIMITCONTENT_DAY` varchar(2000),
  `KQSJ` datetime,
  `BEGINDATE` datetime,
  `PAYTYPE` int,
  `JF` decimal(16,2),
  `TITLE` varchar(2000),
  `IMG2` varchar(2000),
  `DESCRIBE1` varchar(2000),
  `URL` varchar(2000),
  `JLBH` int,
  `BMQFFGZID` int,
  `LIMIT1` int,
  `DESCRIBE` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQYCZZDYD_KLX` (
  `LIMIT_HYKTYPE` int,
  `LIMITCONTENT_HYKTYPE` varchar(2000),
  `HYKTYPE` int,
  `JLBH` int,
  `BMQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQYCZZDYD_MD` (
  `JLBH` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQYCZZDYD_ZSBMQ` (
  `BMQID` int,
  `MZJE` decimal(16,2),
  `BMQID_ZS` int,
  `ZSSL` int,
  `BEGINDATE` datetime,
  `ENDDATE` datetime,
  `BMQFFGZID` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_GMJL` (
  `JLBH` int,
  `CODE` varchar(200),
  `GMJLBH` int,
  `LQSJ` datetime,
  `GMJE` decimal(16,2),
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_GMJLITEM` (
  `YHQCODE` varchar(200),
  `MZJE` decimal(16,2),
  `JLBH` int,
  `HYID` int,
  `BMQFFGZID` int,
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_LQJL` (
  `JLBH` int,
  `CXID` int,
  `BMQID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_LQJLITEM` (
  `JLBH` int,
  `BMQFFGZID` int,
  `HYID` int,
  `PUBLICID` int,
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_LQJLITEM_LB` (
  `JLBH` int,
  `BMQFFGZID` int,
  `HYID` int,
  `PUBLICID` int,
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMQ_LQJL_LB` (
  `JLBH` int,
  `CXID` int,
  `LBID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BMSP` (
  `SHBMID` int,
  `SHSPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BUYCOUPONGZ_COUPON` (
  `YHQID` int,
  `JE` int,
  `DHJE` decimal(16,2),
  `JSMC` varchar(200),
  `JSRQ` datetime,
  `LIMITMONEY` int,
  `LIMITCONTENT` varchar(2000),
  `JLBH` int,
  `HYKTYPE` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BUYCOUPONGZ_LIMIT` (
  `DJJE` decimal(16,2),
  `JLBH` int,
  `HYKTYPE` int,
  `MDID` int,
  `YHQID` int,
  `SENDMONEY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `BUYCOUPONGZ_LIMIT_HY` (
  `DJJE` decimal(16,2),
  `JLBH` int,
  `OPENID` varchar(200),
  `MDID` int,
  `YHQID` int,
  `SENDMONEY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_CZZNDEF` (
  `CZNR` varchar(2000),
  `BJ_TY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMGZDYD` (
  `JLBH` int,
  `HYKTYPE` int,
  `XZMZ` decimal(16,2),
  `XZJE` decimal(16,2),
  `KMID` int,
  `STATUS` int,
  `PUBLICID` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `LIMIT` varchar(200),
  `LIMITCONTENT` varchar(2000),
  `LIMIT_HY` int,
  `LIMITCONTENT_HY` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMGZDYDITEM` (
  `JLBH` int,
  `MZID` int,
  `LIMIT` varchar(200),
  `LIMITCONTENT` varchar(2000),
  `LIMIT_HY` int,
  `LIMITCONTENT_HY` varchar(2000),
  `XZMZ` decimal(16,2),
  `XZJE` decimal(16,2),
  `ZSJF` decimal(16,2),
  `MZJE` decimal(16,2),
  `IMGURL` varchar(2000),
  `MZIMG` varchar(2000),
  `YHFS` int,
  `SFJE` decimal(16,2),
  `LBID` int,
  `HYKTYPE` int,
  `NOTE` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMGZDYDITEM_DEFINE` (
  `MZJE_BEGIN` decimal(16,2),
  `YHBL` decimal(16,2),
  `MZJE_END` decimal(16,2),
  `JLBH` int,
  `NOTE` varchar(2000),
  `MZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMJL` (
  `JLBH` int,
  `GZBH` int,
  `MZJE` decimal(16,2),
  `GMSL` int,
  `KMID` int,
  `LBID` int,
  `HYKTYPE` int,
  `GMZJE` decimal(16,2),
  `SFZJE` decimal(16,2),
  `MZID` int,
  `ZSJE` decimal(16,2),
  `ZTID` int,
  `CODE` varchar(200),
  `STATUS` int,
  `FKSJ` datetime,
  `REFOUND` varchar(200),
  `DJSJ` datetime,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `NAME` varchar(200),
  `SJHM` varchar(200),
  `SFZBH` varchar(200),
  `RZMDID` int,
  `TIME_START` varchar(200),
  `TIME_END` varchar(200),
  `DJLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMJL_CL` (
  `JLBH` int,
  `CODE` varchar(200),
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `SFZJE` int,
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_GMJL_KHXX` (
  `JLBH` int,
  `CARDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_HDGMGZDYD` (
  `JLBH` int,
  `GZMC` varchar(200),
  `MZJE` decimal(16,2),
  `YHFS` int,
  `SFJE` decimal(16,2),
  `LBID` int,
  `HDNR` varchar(2000),
  `LIMIT` varchar(200),
  `LIMITCONTENT` varchar(2000),
  `LIMIT_HY` int,
  `LIMITCONTENT_HY` varchar(2000),
  `HYKTYPE` int,
  `STATUS` int,
  `KMID` int,
  `PUBLICID` int,
  `KSRQ` datetime,
  `JSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_KMDEF` (
  `IMG` varchar(2000),
  `KMID` int,
  `KMMC` varchar(200),
  `ZTID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_KMZTDEF` (
  `ZTID` int,
  `ZTMC` varchar(200),
  `LOGO` varchar(2000),
  `SX` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_LIMIT` (
  `YFFSL` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_LIMIT_HY` (
  `YFFSL` int,
  `UNIONID` varchar(200),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_ZZJL` (
  `UNIONID_TO` varchar(200),
  `STATUS` int,
  `HFXX` varchar(2000),
  `HFSJ` datetime,
  `QXSJ` datetime,
  `JLBH` int,
  `ZYXX` varchar(2000),
  `NAME_FROM` varchar(200),
  `ZSSJ` datetime,
  `PUBLICID_FROM` int,
  `SJHM` varchar(200),
  `UNIONID_FROM` varchar(200),
  `OPENID_FROM` varchar(200),
  `ZSSL` int,
  `NAME_TO` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_ZZJLITEM` (
  `JLBH` int,
  `CARDID` int,
  `YXQ` datetime,
  `MZJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CARD_ZZJL_LS` (
  `JLBH` int,
  `OPENID_FROM` varchar(200),
  `PUBLICID_FROM` int,
  `UNIONID_FROM` varchar(200),
  `NAME_FROM` varchar(200),
  `SJHM` varchar(200),
  `ZSSJ` datetime,
  `ZSSL` int,
  `UNIONID_TO` varchar(200),
  `NAME_TO` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CITY` (
  `NAME` varchar(200),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CJDJDEF` (
  `DJMC` varchar(200),
  `DJID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CJXXDEF` (
  `NAME` varchar(200),
  `CJID` int,
  `DJR` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `MDXX` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CJXXDEFITEM` (
  `LPID` int,
  `CJID` int,
  `DJID` int,
  `RQ` datetime,
  `LJJZRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CJ_HMXX` (
  `ZJDJ` int,
  `CJID` int,
  `CJHM` varchar(200),
  `CJZT` int,
  `ZJSJ` datetime,
  `LJSJ` datetime,
  `MDID` int,
  `XFJLID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `CRMBSKJL` (
  `JLBH` int,
  `MDID` int,
  `SKTNO` varchar(200),
  `XPH` int,
  `HYID` int,
  `XFJE` decimal(16,2),
  `XFRQ` datetime,
  `JF` decimal(16,2),
  `DJR` int,
  `DJRMC` varchar(200),
  `DJSJ` datetime,
  `CMPNAME` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
-- sequences of BravaLia.Pub.SeqGenerator: one row per sequence name
CREATE TABLE IF NOT EXISTS `CRM_SEQ` (
  `SEQNAME` varchar(64) NOT NULL,
  `SEQVAL` bigint NOT NULL,
  PRIMARY KEY (`SEQNAME`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `EXCLUSIVEUSER` (
  `USERID` int,
  `USERNAME` varchar(200),
  `USERNAME_ENG` varchar(200),
  `USERPHONE` varchar(200),
  `USERURL` varchar(2000),
  `USERQRCODEURL` varchar(2000),
  `ISONLINE` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `FXDWDEF` (
  `FXDWID` int,
  `FXDWMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `GXSHXXDY` (
  `GXSHMC` varchar(200),
  `GXSHDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HDFLDEF` (
  `HDFLID` int,
  `HDFLMC` varchar(200),
  `BJ_TY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYKDEF` (
  `HYKNAME` varchar(200),
  `HYKTYPE` int,
  `JFDXFWFS` int,
  `IMG` varchar(2000),
  `YXQCD` int,
  `JFCLFWFS` int,
  `BJ_CDNRJM` int,
  `HMCD` varchar(200),
  `BJ_TH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYKTCFYGZ` (
  `GZID` int,
  `HYKTYPE` int,
  `DHLX` int,
  `DHJF` int,
  `DHJE` int,
  `DHSJ` int,
  `JFDHSX` int,
  `JMSJ` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_BGDD` (
  `BGDDMC` varchar(200),
  `BGDDDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_GBDA` (
  `STATUS` int,
  `BT` int,
  `SFZBH` varchar(200),
  `GXSJ` datetime,
  `GBID` int,
  `GBNAME` varchar(200),
  `SEX` varchar(200),
  `SJHM` varchar(200),
  `ROOMNO` varchar(200),
  `DJR` int,
  `DJSJ` datetime,
  `GSMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_GBDAFJ` (
  `STATUS` int,
  `BT` int,
  `SFZBH` varchar(200),
  `GXSJ` datetime,
  `GBID` int,
  `GBNAME` varchar(200),
  `SEX` varchar(200),
  `SJHM` varchar(200),
  `ROOMNO` varchar(200),
  `DJR` int,
  `DJSJ` datetime,
  `GSMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_GKDA` (
  `GKID` int,
  `DJSJ` datetime,
  `DJR` int,
  `DJRMC` varchar(200),
  `GXSJ` datetime,
  `GXR` int,
  `GXRMC` varchar(200),
  `SEX` varchar(200),
  `SJHM` varchar(200),
  `SFZBH` varchar(200),
  `CSRQ` datetime,
  `HYID` int,
  `TXDZ` varchar(2000),
  `E_MAIL` varchar(200),
  `JHRQ` datetime,
  `HZSRRQ` datetime,
  `CPH` varchar(200),
  `XLID` int,
  `QYID` int,
  `JTSRID` int,
  `XXFS` varchar(200),
  `CXXX` varchar(2000),
  `UPDATE` datetime,
  `INSERT` varchar(200),
  `INTO` varchar(200),
  `HYK_GRXX` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_GRXX` (
  `HYID` int,
  `SJHM` varchar(200),
  `SFZBH` varchar(200),
  `SEX` int,
  `TXDZ` varchar(2000),
  `E_MAIL` varchar(200),
  `CSRQ` datetime,
  `CPH` varchar(200),
  `XLID` int,
  `JTSRID` int,
  `QYID` int,
  `CXXX` varchar(2000),
  `XXFS` varchar(200),
  `JHJNR` datetime,
  `DJSJ` datetime,
  `DJR` int,
  `DJRMC` varchar(200),
  `GXSJ` datetime,
  `GXR` int,
  `GXRMC` varchar(200),
  `JHRQ` datetime,
  `HZSRRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_HYQYDY` (
  `YZBM` varchar(200),
  `QYID` int,
  `QYDM` varchar(200),
  `QYMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_HYXX` (
  `HYID` int,
  `HYK_NO` varchar(200),
  `STATUS` int,
  `HYKTYPE` int,
  `MDID` int,
  `CDNR` varchar(2000),
  `JKRQ` datetime,
  `BJ_PSW` int,
  `YXQ` datetime,
  `DJSJ` datetime,
  `DJR` int,
  `DJRMC` varchar(200),
  `FFSX` int,
  `KHID` int,
  `HY_NAME` varchar(200),
  `WX_CARD` int,
  `TJRSJHM` varchar(200),
  `GKID` int,
  `FXDW` int,
  `YBGDD` varchar(200),
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JEZH` (
  `HYID` int,
  `YE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFBDD` (
  `JLBH` int,
  `CZDD` varchar(200),
  `ZY` varchar(200),
  `DJR` int,
  `DJRMC` varchar(200),
  `DJSJ` datetime,
  `ZXR` int,
  `ZXRMC` varchar(200),
  `ZXRQ` datetime,
  `TZJF` decimal(16,2),
  `WCLJF_OLD` varchar(200),
  `HYID` int,
  `XFJE` decimal(16,2),
  `BJ_CLWCLJF` decimal(16,2),
  `BJ_CLBQJF` decimal(16,2),
  `BJ_CLBNLJJF` decimal(16,2),
  `BJ_CLLJJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFBDDITEM` (
  `JLBH` int,
  `HYID` int,
  `HYK_NO` varchar(200),
  `HYKTYPE` int,
  `WCLJF_OLD` varchar(200),
  `TZJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFBDJL` (
  `HYID` int,
  `RQ` datetime,
  `YEARMONTH` int,
  `JF_ZJ` int,
  `JF_JS` int,
  `JF` decimal(16,2),
  `LJJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFBDJLMX` (
  `HYID` int,
  `RQ` datetime,
  `CLLX` int,
  `JLBH` int,
  `BDJF` decimal(16,2),
  `WCLJFBD` decimal(16,2),
  `BJ_WX` int,
  `CLSJ` datetime,
  `CZMD` int,
  `BQJFBD` int,
  `BNLJJFBD` int,
  `SYJF` decimal(16,2),
  `SJLX` int,
  `JYBH` int,
  `SKTNO` varchar(200),
  `ZY` varchar(200),
  `WCLJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFBDJLMX_MD` (
  `JYBH` int,
  `MDID` int,
  `WCLJFBD` varchar(200),
  `WCLJF` decimal(16,2),
  `HYID` int,
  `RQ` datetime,
  `CLLX` int,
  `JLBH` int,
  `SJLX` int,
  `BDJF` decimal(16,2),
  `SYJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFDHBL` (
  `JLBH` int,
  `KSRQ` datetime,
  `BJ_LSJF` int,
  `FWFS` int,
  `JSRQ` datetime,
  `HYKTYPE` int,
  `QDJF` decimal(16,2),
  `LX` int,
  `ZFCS_CARD` int,
  `DHJF` decimal(16,2),
  `STATUS` int,
  `ZJESX` int,
  `DHJE` decimal(16,2),
  `MDID` int,
  `SHDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFDH_CARD_XCS` (
  `ZFCS` int,
  `HYID` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFFHLPKC` (
  `KCSL` int,
  `LPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFFHLPXX` (
  `LPMC` varchar(200),
  `PIC_URL` varchar(2000),
  `IMG` varchar(2000),
  `LPJS` varchar(2000),
  `LPDJ` decimal(16,2),
  `LPQC` varchar(200),
  `LPJF` decimal(16,2),
  `FHFS` decimal(16,2),
  `YJJE` decimal(16,2),
  `BJ_WKC` int,
  `LPID` int,
  `DJSJ` datetime,
  `DHJF` decimal(16,2),
  `BJ_NORMAL` int,
  `LPDM` varchar(200),
  `DHCS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFYEAR` (
  `WCLJF` decimal(16,2),
  `HYID` int,
  `HYKTYPE` int,
  `ND` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_JFZH` (
  `WCLJF` decimal(16,2),
  `BQJF` decimal(16,2),
  `BNLJJF` decimal(16,2),
  `LJJF` decimal(16,2),
  `HYID` int,
  `LJXFJE` decimal(16,2),
  `ZKJE` decimal(16,2),
  `LJZKJE` decimal(16,2),
  `XFJE` decimal(16,2),
  `MDID` int,
  `CLJF` decimal(16,2),
  `BNXFJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_MDJF` (
  `HYID` int,
  `MDID` int,
  `WCLJF` decimal(16,2),
  `BQJF` decimal(16,2),
  `BNLJJF` decimal(16,2),
  `LJJF` decimal(16,2),
  `LJXFJE` decimal(16,2),
  `ZKJE` decimal(16,2),
  `LJZKJE` decimal(16,2),
  `XFJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_VIPJLCLJL_MD` (
  `JLBH` int,
  `MDID` int,
  `LJXFJE` decimal(16,2),
  `ZKJE` decimal(16,2),
  `CLJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_XFCJ_JFJL_FHY` (
  `WCLJF` decimal(16,2),
  `FANSCODE` varchar(200),
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_XFCJ_YHQJL_FHY` (
  `JE` decimal(16,2),
  `FANSCODE` varchar(200),
  `YHQID` int,
  `MDFWDM` varchar(200),
  `JSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_XFJL` (
  `HYID` int,
  `XFJLID_OLD` varchar(200),
  `MDID` int,
  `SKTNO` varchar(200),
  `JLBH` int,
  `XFSJ` datetime,
  `JE` decimal(16,2),
  `XFJLID` int,
  `STATUS` int,
  `JF` decimal(16,2),
  `DJLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_XFJL_SP` (
  `XSJE` decimal(16,2),
  `SHSPID` int,
  `XFJLID` int,
  `INX` int,
  `XSSL` decimal(16,2),
  `JF` decimal(16,2),
  `ZKJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_XFJL_ZFFS` (
  `XFJLID` int,
  `INX` int,
  `JE` decimal(16,2),
  `ZFFSID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_YEBD` (
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_YHQCLJL` (
  `HYID` int,
  `JYBH` int,
  `CLSJ` datetime,
  `JZRQ` datetime,
  `CLLX` int,
  `YHQID` int,
  `JSRQ` datetime,
  `MDFWDM` varchar(200),
  `JLBH` int,
  `MDID` int,
  `SKTNO` varchar(200),
  `ZY` varchar(200),
  `JFJE` decimal(16,2),
  `DFJE` decimal(16,2),
  `YE` decimal(16,2),
  `BJ_WX` int,
  `CODE` varchar(200),
  `CXID` int,
  `BJ_WXINSERT` int,
  `INTO` varchar(200),
  `HYK_YHQCLJL` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYK_YHQZH` (
  `JE` decimal(16,2),
  `HYID` int,
  `YHQID` int,
  `JSRQ` datetime,
  `MDFWDM` varchar(200),
  `JYDJJE` decimal(16,2),
  `CXID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYXFJL` (
  `XFJLID_OLD` varchar(200),
  `MDID` int,
  `SKTNO` varchar(200),
  `JLBH` int,
  `XFSJ` datetime,
  `JE` decimal(16,2),
  `XFJLID` int,
  `HYID` int,
  `JF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYXFJL_SP` (
  `SHSPID` int,
  `XFJLID` int,
  `INX` int,
  `XSSL` decimal(16,2),
  `XSJE` decimal(16,2),
  `JF` decimal(16,2),
  `ZKJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYXFJL_ZFFS` (
  `XFJLID` int,
  `INX` int,
  `JE` decimal(16,2),
  `ZFFSID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `HYXXXMDEF` (
  `XMID` int,
  `NR` varchar(2000),
  `XMLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `JIFEN_PARKJL` (
  `HYID` int,
  `JLBH` int,
  `MDID` int,
  `GZJLBH` int,
  `SJDHJF` decimal(16,2),
  `SJDHJE` decimal(16,2),
  `TJSJ` datetime,
  `ORDERNO` varchar(200),
  `PLATENO` varchar(200),
  `ENTERTIME` varchar(200),
  `ENDTIME` varchar(200),
  `PARKING_HOUR` int,
  `PUBLICID` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MDDY` (
  `MDMC` varchar(200),
  `MDID` int,
  `SHDM` varchar(200),
  `GXSHDM` varchar(200),
  `MDDM` varchar(200),
  `MDJH` varchar(200),
  `MDFWMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MDDY_GXSH` (
  `GXSHDM` varchar(200),
  `MDID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MDFWDM_DEF` (
  `MDFWDM` varchar(200),
  `MDFWMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MDFWDM_DEF_MD` (
  `MDFWDM` varchar(200),
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MDFXDW` (
  `FXDWID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MEZLLB` (
  `LBMC` varchar(200),
  `LBID` int,
  `CXID` int,
  `JF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MEZLLB_BMQ` (
  `BMQID` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `JE` decimal(16,2),
  `SL` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MEZLLB_LP` (
  `LPID` int,
  `SL` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MEZLLB_YHQ` (
  `YHQID` int,
  `JE` decimal(16,2),
  `JSRQ` datetime,
  `YXQTS` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARDLXZX` (
  `YFFSL` int,
  `JLBH` int,
  `XH` int,
  `GZRX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARDLX_LQJL` (
  `JLBH` int,
  `XH` int,
  `HYID` int,
  `LBID` int,
  `LBMC` varchar(200),
  `MDID` int,
  `JYBH` int,
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARDZX` (
  `YFFSL` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARD_LPFFGZ` (
  `JLBH` int,
  `STATUS` int,
  `LX` int,
  `PUBLICID` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `ZY` varchar(200),
  `XZSL` int,
  `LJYXQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARD_LPFFGZITEM` (
  `LBID` int,
  `HYKTYPE` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARD_LPFFGZ_MD` (
  `JLBH` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARD_LPFFJL` (
  `JYBH` int,
  `CHANNALID` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `DJSJ` datetime,
  `DJJLBH` int,
  `LBID` int,
  `LJYXQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_CARD_LXGZDY` (
  `INX` int,
  `GZRS` int,
  `YHQJE` decimal(16,2),
  `XZZS` int,
  `JXMC` varchar(200),
  `LBID` int,
  `DHYLXXZRS` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCDYD` (
  `KSRQ` datetime,
  `JLBH` int,
  `DCZT` varchar(200),
  `JSRQ` datetime,
  `STATUS` int,
  `ZY` varchar(200),
  `XZSL` int,
  `JLMS` varchar(200),
  `LJYXQ` datetime,
  `FINISHNOTE` varchar(2000),
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCDYDITEM` (
  `PAGE_ID` int,
  `PAGE_NAME` varchar(200),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCDYDITEM_TM` (
  `ID` int,
  `BJ_TYPE` int,
  `PAGE_ID` int,
  `JLBH` int,
  `BH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCJL` (
  `JLBH` int,
  `RQ` datetime,
  `DJSJ` datetime,
  `DJJLBH` int,
  `HYID` int,
  `LBID` int,
  `LJYXQ` datetime,
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCJLITEM` (
  `JLBH` int,
  `ID` int,
  `NRID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCNRDEF` (
  `MC` varchar(200),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCNRDEF_ITEM` (
  `NRID` int,
  `ID` int,
  `NRMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_DCZX` (
  `YFFSL` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_JCDEF` (
  `MC` varchar(200),
  `SHOWINDEX` varchar(200),
  `JC` varchar(200),
  `IMG` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LMSHDY` (
  `MC` varchar(200),
  `RJDJ` decimal(16,2),
  `ADDRESS` text,
  `PHONE` varchar(200),
  `TIME` datetime,
  `LEN` decimal(16,2),
  `LAT` decimal(16,2),
  `TITLE` varchar(2000),
  `CONTENT` varchar(2000),
  `NR` varchar(2000),
  `SCRS` int,
  `YHJS` varchar(2000),
  `IMG` varchar(2000),
  `ID` int,
  `LOGO` varchar(2000),
  `LXID` int,
  `BZ` varchar(2000),
  `BJ_TY` int,
  `PUBLICID` int,
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LMSHLXDEF` (
  `LXMC` varchar(200),
  `LXID` int,
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZ` (
  `GZID` int,
  `GZMC` varchar(200),
  `XZCS_HY` int,
  `XZCS_DAY_HY` int,
  `XZCS` int,
  `XZTS_HY` varchar(200),
  `XZTS_DAY_HY` varchar(200),
  `XZTS` varchar(200),
  `JFCLFS` int,
  `JF` decimal(16,2),
  `JF_TS` varchar(200),
  `GZJS` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZDYD` (
  `KSRQ` datetime,
  `JLBH` int,
  `JSRQ` datetime,
  `GZID` int,
  `LJYXQ` datetime,
  `STATUS` int,
  `DJLX` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZDYDITEM` (
  `RQ` int,
  `XZSL` int,
  `WXTS` varchar(200),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZDYD_MD` (
  `MDID` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZ_LP` (
  `XH` int,
  `LBID` int,
  `FFZSL` int,
  `WXZY` varchar(200),
  `IMG` varchar(2000),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFGZ_LP_ITEM` (
  `XH` int,
  `VAL` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX` (
  `YFFSL` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_DAY` (
  `YFFSL` int,
  `GZID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_HY` (
  `YFFSL` int,
  `UNIONID` varchar(200),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_HY_DAY` (
  `YFFSL` int,
  `UNIONID` varchar(200),
  `GZID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_HY_MX` (
  `JYBH` int,
  `JC` int,
  `LBID` int,
  `DJSJ` datetime,
  `DJLX` int,
  `LJYXQ` datetime,
  `DJJLBH` int,
  `MDID` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_HY_MXITEM` (
  `JYBH` int,
  `LBID` int,
  `LPID` int,
  `LPLX` int,
  `JSRQ` datetime,
  `JE` decimal(16,2),
  `STATUS` int,
  `LJSJ` datetime,
  `GK_NAME` varchar(200),
  `GK_SFZBH` varchar(200),
  `GK_SJHM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPFFZX_JC` (
  `YFFSL` int,
  `GZID` int,
  `JC` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPZDEF_YHQ` (
  `LBMC` varchar(200),
  `LBID` int,
  `IMG` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_LPZDEF_YHQ_ITEM` (
  `LPID` int,
  `LPLX` int,
  `JSRQ` datetime,
  `JE` decimal(16,2),
  `BMQID` int,
  `LBID` int,
  `BMQKSRQ` datetime,
  `CXID` int,
  `BMQFFGZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_NEWACTIVITY` (
  `ACTID` int,
  `DESCRIBE` varchar(2000),
  `ACTNAME` varchar(200),
  `ACTIME` varchar(200),
  `HDNR` varchar(2000),
  `IMG` varchar(2000),
  `INX` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `PUBLICID` int,
  `BJ_TY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SELLCODE` (
  `POSCODE` varchar(200),
  `JLBH` int,
  `POSMONEY` decimal(16,2),
  `POSTIME` datetime,
  `POSID` varchar(200),
  `TIMEINT` varchar(200),
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `DJSJ` datetime,
  `JF` decimal(16,2),
  `ID` int,
  `JYBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGN` (
  `UNIONID` varchar(200),
  `HYID` int,
  `DAY` int,
  `MONTH` int,
  `YEAR` int,
  `RQ` datetime,
  `DJSJ` datetime,
  `ZSJF` decimal(16,2),
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGNXX` (
  `COUNTS` int,
  `LJ_COUNTS` int,
  `WCLJF` decimal(16,2),
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGNXXITEM` (
  `COUNTS` int,
  `LJ_COUNTS` int,
  `WCLJF` decimal(16,2),
  `LAST_SIGNTIME` datetime,
  `GZJLBH` int,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGN_GZ` (
  `JLBH` int,
  `KSRQ` datetime,
  `STATUS` int,
  `JSRQ` datetime,
  `CONTENT` varchar(2000),
  `COUNTS` int,
  `GZJS` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGN_GZITEM` (
  `COUNTS` int,
  `HYKTYPE` int,
  `ZSJF` decimal(16,2),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGN_GZMX` (
  `JLBH` int,
  `HYKTYPE` int,
  `ZSJF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_SIGN_IMG` (
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YDFWDEF` (
  `IMG` varchar(2000),
  `YYNR` varchar(2000),
  `KJJF` int,
  `ID` int,
  `HDKSSJ` datetime,
  `HDJSSJ` datetime,
  `STATUS` int,
  `MC` varchar(200),
  `ADDRESS` varchar(2000),
  `XXNR` varchar(2000),
  `HDFLID` int,
  `YYTM` varchar(200),
  `TYPE` int,
  `XZRS` int,
  `KSRQ` datetime,
  `XZCS_DHY` int,
  `JSRQ` datetime,
  `PUBLICID` int,
  `PHONE` varchar(200),
  `YYRULE` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YDFWDEF_KLX` (
  `HYKTYPE` int,
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YDFWDEF_MD` (
  `MDID` int,
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YDFWJL` (
  `JLBH` int,
  `ID` int,
  `HYID` int,
  `MDID` int,
  `RQ` datetime,
  `GKXM` varchar(200),
  `LXDH` varchar(200),
  `DJSJ` datetime,
  `STATUS` int,
  `BJ_CJ` int,
  `CJRS` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `LXR` varchar(200),
  `SJHM` varchar(200),
  `KJJF` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQDYD` (
  `GZID` int,
  `JLBH` int,
  `MDID` int,
  `JSRQ` datetime,
  `PUBLICID` int,
  `STATUS` int,
  `KSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQGZ` (
  `GZMC` varchar(200),
  `NOTE` varchar(2000),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQGZITEM_YHQ` (
  `JE` decimal(16,2),
  `MDID` int,
  `YHQID` int,
  `GZID` int,
  `HYKTYPE` int,
  `IMG` varchar(2000),
  `SYFW` varchar(200),
  `YHXQ` varchar(200),
  `LQXZ` varchar(200),
  `SHOWNAME` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQGZTEM` (
  `MDID` int,
  `YHQID` int,
  `SYJSRQ` datetime,
  `XZCS` int,
  `XZTS` varchar(200),
  `XZCS_HY` int,
  `XZTS_HY` varchar(200),
  `XZCS_DAY` int,
  `XZTS_DAY` varchar(200),
  `XZCS_DAYHY` int,
  `XZTS_DAYHY` varchar(200),
  `WXZY` varchar(200),
  `IMG` varchar(2000),
  `ENDTIME` datetime,
  `SHOWNAME` varchar(200),
  `GZID` int,
  `TITLE` varchar(2000),
  `DESCRIBE` varchar(2000),
  `URL` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQGZ_GROUP` (
  `GRPID` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQSQJL` (
  `JLBH` int,
  `GZID` int,
  `YHQID` int,
  `HYID` int,
  `GZJLBH` int,
  `DJSJ` datetime,
  `JE` decimal(16,2),
  `SYJSRQ` datetime,
  `MDID` int,
  `HYKTYPE` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQZX` (
  `YFFSL` int,
  `GZID` int,
  `MDID` int,
  `YHQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQZXDAY` (
  `YFFSL` int,
  `GZID` int,
  `MDID` int,
  `YHQID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQZXDAY_HY` (
  `YFFSL` int,
  `GZID` int,
  `MDID` int,
  `YHQID` int,
  `HYID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBILE_YHQZX_HY` (
  `YFFSL` int,
  `GZID` int,
  `MDID` int,
  `YHQID` int,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBLE_CARD_LXHYMJL` (
  `UNIONID` varchar(200),
  `DJSJ` datetime,
  `LXM` varchar(200),
  `PUBLICID` int,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBLE_CARD_LXJL` (
  `LXHYID` int,
  `DJSJ` datetime,
  `BLXUNIONID` varchar(200),
  `BLXHYID` int,
  `BLXRNC` varchar(200),
  `GZJLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MOBLIE_CARD_LXDYD` (
  `KSRQ` datetime,
  `JLBH` int,
  `JSRQ` datetime,
  `STATUS` int,
  `YHQID` int,
  `MDID` int,
  `SYJSRQ` datetime,
  `BZ` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MYKRULE` (
  `MDID` int,
  `XDYJY` varchar(200),
  `PROPERTY1` int,
  `FLAG` int,
  `MYKID` int,
  `YXQ_Z` datetime,
  `MYKNAME` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MZKXX` (
  `HYID` int,
  `HYK_NO` varchar(200),
  `HYKTYPE` int,
  `JKRQ` datetime,
  `YXQ` datetime,
  `DJSJ` datetime,
  `DJR` varchar(200),
  `DJRMC` varchar(200),
  `MDID` int,
  `STATUS` int,
  `CARDID` int,
  `KMID` int,
  `YE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MZK_ENCODETRCK` (
  `JLBH` int,
  `OPENID` varchar(200),
  `PUBLICID` int,
  `UNIONID` varchar(200),
  `COUNT` int,
  `CONTENT` varchar(2000),
  `DJSJ` datetime,
  `ZFFS` int,
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MZK_JEZH` (
  `QCYE` decimal(16,2),
  `YE` decimal(16,2),
  `HYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `MZK_NAVIMG` (
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `PUBLICID` int,
  `BJ_TY` int,
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `POS` (
  `MDID` int,
  `POS` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `QBDY` (
  `QBID` int,
  `QBMC` varchar(200),
  `IMG` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `QBDY_ITEM` (
  `JE` decimal(16,2),
  `QBID` int,
  `QID` int,
  `QLX` int,
  `KSRQ` datetime,
  `QMC` varchar(200),
  `JSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHBM` (
  `BMDM` varchar(200),
  `SHBMID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHDY` (
  `SHMC` varchar(200),
  `SHDM` varchar(200),
  `MDFWMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHSPFL` (
  `SHSPFLID` int,
  `SPFLDM` varchar(200),
  `SHDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHSPSB` (
  `SBMC` varchar(200),
  `SHSBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHSPXX` (
  `SHSPID` int,
  `SHSPFLID` int,
  `SPDM` varchar(200),
  `SPMC` varchar(200),
  `SHSBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `SHZFFS` (
  `ZFFSMC` varchar(200),
  `SHZFFSID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_ACTIVITY` (
  `ACTIVITYURL` varchar(2000),
  `MESSAGETEMPLATEID` int,
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_ACTIVITY_DETAIL_C` (
  `COLVALUE` varchar(200),
  `MESSAGETEMPLATEDETAILID` int,
  `ACTIVITYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_MESSAGETEMPLATE` (
  `TEMPLATEID` varchar(200),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_MESSAGETEMPLATE_DETAIL` (
  `COLVALUETYPE` int,
  `COLNAMETYPE_T` varchar(200),
  `COLNAMETYPE` varchar(200),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_PARKPAY_CL` (
  `CODE` varchar(200),
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `JE` int,
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_PARKPAY_CLJL` (
  `STATUS` int,
  `DJSJ` datetime,
  `PLATENO` varchar(200),
  `FREEMONEY` decimal(16,2),
  `FREETIME` varchar(200),
  `ENTRYTIME` varchar(200),
  `PARKING_HOUR` varchar(200),
  `ORDERNO` varchar(200),
  `FREEDETAIL` varchar(2000),
  `REFOUND` varchar(200),
  `CODE` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `JE` decimal(16,2),
  `JLBH` varchar(200),
  `PARKMONEY` decimal(16,2),
  `PARKJF` decimal(16,2),
  `PARKYHQ` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_PAY_CL` (
  `CODE` varchar(200),
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `JE` decimal(16,2),
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WECHAT_PAY_CLJL` (
  `STATUS` int,
  `REFOUND` varchar(200),
  `DJSJ` datetime,
  `CODE` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `JE` decimal(16,2),
  `TIME_START` varchar(200),
  `TIME_END` varchar(200),
  `MDID` int,
  `JLBH` int,
  `YHQID` int,
  `YHQJE` decimal(16,2),
  `YHQJSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WXKQFA` (
  `IMGURL` varchar(2000),
  `RULENO` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WXSENDJL` (
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `HYK_NO` varchar(200),
  `XFSJ` varchar(200),
  `MDID` int,
  `MDMC` varchar(200),
  `XFJLID` int,
  `JE` decimal(16,2),
  `YE` decimal(16,2),
  `JF` decimal(16,2),
  `WCLJF` decimal(16,2),
  `TSSJ` datetime,
  `SVRMSGID` int,
  `XPH` int,
  `LX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WXSENDYHQMSGJL` (
  `JLBH` int,
  `OPENID` varchar(200),
  `ACTIVITYID` int,
  `SENDJLBH` varchar(200),
  `TSSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ANSWER` (
  `GZJLBH` int,
  `ANSWER` varchar(2000),
  `MUSICURL` varchar(2000),
  `TITLE` varchar(2000),
  `DESCRIPTION` varchar(2000),
  `WX_MID` varchar(200),
  `ASKID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ANSWERGZDEF` (
  `TYPE` varchar(200),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ANSWERITEM` (
  `TITLE` varchar(2000),
  `DESCRIPTION` varchar(2000),
  `DESCRIBE` varchar(2000),
  `URL` varchar(2000),
  `PIC_URL` varchar(2000),
  `ASKID` int,
  `DM` varchar(200),
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_APPFORMID` (
  `STATUS` int,
  `OPENID` varchar(200),
  `FORMID` varchar(200),
  `YXQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ASKRESPONDDATA` (
  `ASKID` int,
  `ASK` varchar(2000),
  `TYPE` int,
  `STATUS` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_AUTHORIZER` (
  `ACCESSTOKEN` varchar(200),
  `TIME` varchar(200),
  `REFESH_TOKEN` varchar(200),
  `APPID` varchar(200),
  `PUBLICID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BINDCARDJL` (
  `JYBH` int,
  `HYID` int,
  `OPENID` varchar(200),
  `UNIONID` varchar(200),
  `HYKTYPE` int,
  `LX` int,
  `SJHM` varchar(200),
  `MDID` int,
  `DJSJ` datetime,
  `PUBLICID` int,
  `TJRSJHM` varchar(200),
  `TJRID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BINDKBHYK` (
  `WXCODE` varchar(200),
  `OPENID` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_DAY` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2),
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_DAY_LB` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `CXID` int,
  `BMQFFGZID` int,
  `LBID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_HY` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `UNIONID` varchar(200),
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_HY_DAY` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `UNIONID` varchar(200),
  `CXID` int,
  `BMQFFGZID` int,
  `BMQID` int,
  `MZJE` decimal(16,2),
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_HY_DAY_LB` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `UNIONID` varchar(200),
  `CXID` int,
  `BMQFFGZID` int,
  `LBID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_HY_LB` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `UNIONID` varchar(200),
  `CXID` int,
  `BMQFFGZID` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BMQFFXZ_LB` (
  `YFFSL` int,
  `PUBLICID` int,
  `MDID` int,
  `CXID` int,
  `BMQFFGZID` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCODECOUPON_HYKTYPELIMIT` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCODECOUPON_LIMIT` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCODECOUPON_LIMIT_DAY` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCODECOUPON_LIMIT_HY` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `OPENID` varchar(200),
  `YHQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONDYD` (
  `JSSJ` datetime,
  `JLBH` int,
  `PUBLICID` int,
  `STATUS` int,
  `KSSJ` datetime,
  `MDID` int,
  `RZMDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONDYDITEM` (
  `PAYMONEY` int,
  `YHQID` int,
  `YHQJE` decimal(16,2),
  `JSRQ` datetime,
  `LIMIT` varchar(200),
  `LIMITCONTENT` text,
  `JSMC` varchar(200),
  `IMG` text,
  `LIMIT_HY` int,
  `LIMITCONTENT_HY` text,
  `HDJS` text,
  `GZSM` varchar(2000),
  `SHOWNAME` varchar(200),
  `LIMIT_DAY` int,
  `LIMITCONTENT_DAY` varchar(2000),
  `ENDTIME` datetime,
  `JLBH` int,
  `LIMIT1` int,
  `TITLE` varchar(2000),
  `IMG2` varchar(2000),
  `DESCRIBE1` varchar(2000),
  `URL` varchar(2000),
  `DESCRIBE` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONDYDITEM_HYKTYPE` (
  `LIMIT_HYKTYPE` int,
  `LIMITCONTENT_HYKTYPE` varchar(2000),
  `HYKTYPE` int,
  `JLBH` int,
  `YHQID` int,
  `LIMIT1` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONDYD_MD` (
  `MDID` int,
  `JLBH` int,
  `LIMIT1` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONPACKAGE_LIMIT` (
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `PAYSL` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONPACKAGE_LIMIT_DAY` (
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `PAYSL` int,
  `RQ` datetime,
  `OPENID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONPACKAGE_LIMIT_HY` (
  `XDSL` int,
  `JLBH` int,
  `OPENID` varchar(200),
  `YHQID` int,
  `PAYSL` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPONPACKAGE_LIMIT_RQ` (
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `PAYSL` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPON_HYKTYPELIMIT` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPON_LIMIT` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPON_LIMIT_DAY` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `YHQID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUGCOUPON_LIMIT_HY` (
  `PAYSL` int DEFAULT 0,
  `XDSL` int,
  `JLBH` int,
  `OPENID` varchar(200),
  `YHQID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUYGIFTCARD_LIMIT` (
  `XDSL` int DEFAULT 0,
  `JLBH` int,
  `MZID` int,
  `PAYSL` int DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_BUYGIFTCARD_LIMIT_HY` (
  `XDSL` int DEFAULT 0,
  `JLBH` int,
  `UNIONID` varchar(200),
  `PAYSL` int DEFAULT 0,
  `MZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CANCELHYXX` (
  `JLBH` int,
  `HYID` int,
  `HYK_NO` varchar(200),
  `HYKTYPE` int,
  `OPENID` varchar(200),
  `DJR` int,
  `DJSJ` datetime,
  `DJRMC` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CARDLQJL` (
  `JLBH` int,
  `OPENID` varchar(200),
  `CARDID` varchar(200),
  `DJSJ` datetime,
  `CODE` varchar(200),
  `HYID` int,
  `HYK_NO` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CARDPHONEXX` (
  `SJHM` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CARDXX` (
  `UNIONID` varchar(200),
  `CARDID` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CARDXX_TH` (
  `UNIONID` varchar(200),
  `CARDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CENTPAYPSW` (
  `BJ_FINGERPAY` int,
  `PASSWORD` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CHOICEHYK` (
  `HYID` int,
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_COMPONENT` (
  `TOKEN` varchar(200),
  `TIME` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHDYD` (
  `JLBH` int,
  `TITLE` varchar(2000),
  `IMGURL` varchar(2000),
  `GZID` int,
  `KSRQ` datetime,
  `STATUS` int,
  `JSRQ` datetime,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGMJL` (
  `JLBH` int,
  `DYDJLBH` int,
  `GZDID` int,
  `GZDINX` int,
  `CZJE` decimal(16,2),
  `LBID` int,
  `ZFJE` decimal(16,2),
  `VIPID` int,
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `CODE` varchar(200),
  `DJSJ` datetime,
  `STATUS` int,
  `OPENID` varchar(200),
  `MDID` int,
  `HYNAME` varchar(200),
  `SJHM` varchar(200),
  `RZMDID` int,
  `FKSJ` datetime,
  `CZSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGM_LIMIT` (
  `PAYSL` int,
  `TOTAL` int,
  `JLBH` int,
  `GZINX` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGM_LIMIT_DAY` (
  `PAYSL` int,
  `TOTAL` int,
  `JLBH` int,
  `GZINX` int,
  `GZID` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGM_LIMIT_HY` (
  `PAYSL` int,
  `TOTAL` int,
  `JLBH` int,
  `GZINX` int,
  `GZID` int,
  `UNIONID` varchar(200),
  `VIPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGM_LIMIT_HY_DAY` (
  `PAYSL` int,
  `TOTAL` int,
  `JLBH` int,
  `GZINX` int,
  `GZID` int,
  `RQ` datetime,
  `UNIONID` varchar(200),
  `VIPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGZD` (
  `GZID` int,
  `GZMC` varchar(200),
  `XZJE` decimal(16,2),
  `XZJE_TX` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_CZZHGZDITEM` (
  `INX` int,
  `CZJE` decimal(16,2),
  `LBID` int,
  `ZFJE` decimal(16,2),
  `CZMC` varchar(200),
  `CZIMG` varchar(2000),
  `CZJS` varchar(2000),
  `XZSL` int,
  `XZSLTX` varchar(200),
  `XZSL_DAY` int,
  `XZSLTX_DAY` varchar(200),
  `XZSL_HY` int,
  `XZSLTX_HY` varchar(200),
  `XZSL_HY_DAY` int,
  `XZSLTX_HY_DAY` varchar(200),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_DISTRICT` (
  `CODE` varchar(200),
  `MC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_FANS` (
  `FANCODE` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_FKFSITEM` (
  `ID` int,
  `NAME` varchar(200),
  `TITLE` varchar(2000),
  `VALUE` varchar(200),
  `APPBJ` int,
  `JMBJ` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_FL` (
  `FLMC` varchar(200),
  `FLID` int,
  `IMG` varchar(2000),
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_GGW` (
  `ID` int,
  `MC` varchar(200),
  `TITLE` varchar(2000),
  `URL` varchar(2000),
  `PATH` varchar(2000),
  `COLOR` varchar(200),
  `KSSJ` datetime,
  `JSSJ` datetime,
  `STATUS` int,
  `WEBFRAMECODE` varchar(200),
  `MDID` int,
  `XSINX` int,
  `CONTENT` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_GGWZDEF` (
  `HEIGHT` int,
  `WIDTH` int,
  `WEBFRAMECODE` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYKHYXX` (
  `UNIONID` varchar(200),
  `TJRID` int,
  `HYID` int,
  `BINDCODE` varchar(200),
  `BINDCARDTIME` datetime,
  `CARDID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYQY` (
  `TYPE` int,
  `NAME` varchar(200),
  `IMG` varchar(2000),
  `QYNR` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYQYDEF` (
  `HYKTYPE` int,
  `HYKNAME` varchar(200),
  `PUBLICID` int,
  `JS` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYQYDEFMOD` (
  `MKID` int,
  `PUBLICID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYQYMKDEF` (
  `MKMC` varchar(200),
  `MKIMG` varchar(2000),
  `JSNR` varchar(2000),
  `MKID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HYXXGXJL` (
  `JLBH` int,
  `HYID` int,
  `UNIONID` varchar(200),
  `GZID` int,
  `LXID` int,
  `SCXGSJ` datetime,
  `JF` decimal(16,2)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HY_ADDRESS` (
  `JLBH` int,
  `HYID` int,
  `SHENG` varchar(200),
  `CITY` varchar(200),
  `QU` varchar(200),
  `ADDRESS` varchar(2000),
  `SJHM` varchar(200),
  `ISMR` int,
  `HYNAME` varchar(200),
  `POSTNUM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_HY_PLATENOLSJL` (
  `JLBH` int,
  `OPENID` varchar(200),
  `PLATENO` varchar(200),
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_INFOITEM` (
  `ID` int,
  `TITLE` varchar(2000),
  `CONTENT` varchar(2000),
  `YXRQ_S` datetime,
  `YXRQ_E` datetime,
  `STATUS` int,
  `WEBFRAMECODE` varchar(200),
  `MDID` int,
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFDHGZJS` (
  `ID` int,
  `GZJS` varchar(2000),
  `PUBLICID` int,
  `BJ_TY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLGZ` (
  `JLBH` int,
  `CLFS` int,
  `BJ_KCDYJF` int,
  `HYKTYPE` int,
  `YHQFS` int,
  `YHQID` int,
  `SYJSRQ` datetime,
  `SYDAY` int,
  `GXSHDM` varchar(200),
  `JSFS` int,
  `JSFZ` decimal(16,2),
  `DHBL` decimal(16,2),
  `FLFWFS` int,
  `GZJS` varchar(2000),
  `XZCS_HY_JF` int,
  `XZCS_HY_TS` varchar(200),
  `XZCS_JF` int,
  `XZCS_TS` varchar(200),
  `JFCLFS` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `STATUS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLGZITEM` (
  `XH` int,
  `JFXX` decimal(16,2),
  `JFSX` decimal(16,2),
  `FLBL` decimal(16,2),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLGZITEM_FZ` (
  `XH` int,
  `DHJF` decimal(16,2),
  `DHJE` decimal(16,2),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLJL` (
  `JYBH` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `HYKTYPE` int,
  `MDID` int,
  `GZJLBH` int,
  `DHJF` decimal(16,2),
  `DHJE` decimal(16,2),
  `DJSJ` datetime,
  `LX` int,
  `LPID` int,
  `LPSL` int,
  `LJYXQ` datetime,
  `STATUS` int,
  `THFS` int,
  `JFBDJLBH` int,
  `YHQJE` decimal(16,2),
  `YHQID` int,
  `SYJSRQ` datetime,
  `BZ` varchar(2000),
  `LPLX` int,
  `GXSHDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLLPDYD` (
  `MDID` int,
  `LJYXQ` datetime,
  `BZ` varchar(2000),
  `CLFS` int,
  `GZID` int,
  `JLBH_NEW` int,
  `JLBH` int,
  `KSRQ` datetime,
  `STATUS` int,
  `JSRQ` datetime,
  `DJLX` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLLPGZ_LP` (
  `XZCS_HY` int,
  `XZCS_DAY_HY` int,
  `XZCS` int,
  `XZCS_DAY` int,
  `WXZY` varchar(200),
  `XZCS_HY_TS` varchar(200),
  `XZCS_DAY_HY_TS` varchar(200),
  `XZCS_TS` varchar(200),
  `XZCS_DAY_TS` varchar(200),
  `GZID` int,
  `LPID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFFLLPGZ_LP_HYK` (
  `HYKTYPE` int,
  `GZID` int,
  `LPID` int,
  `LPJF` decimal(16,2),
  `LPJE` decimal(16,2),
  `BJ_PAY` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFHLGZDY` (
  `XZCS_HY` varchar(200),
  `XZCS_HY_T` int,
  `XZCS` int,
  `XZCS_R` int,
  `XZTS_HY` int,
  `XZTS_HY_T` varchar(200),
  `XZTS` varchar(200),
  `XZTS_R` varchar(200),
  `JLBH` int,
  `KSRQ` datetime,
  `ZXR` varchar(200),
  `JSRQ` datetime,
  `MDID` int,
  `PUBLICID` int,
  `BZ` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFHLGZDYITEM` (
  `BMQID` int,
  `JF` decimal(16,2),
  `JLBH` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFHQGZDY` (
  `GZMC` varchar(200),
  `JFCLFS` int,
  `BZ` varchar(2000),
  `MDID` int,
  `JLBH` int,
  `KSRQ` datetime,
  `STATUS` int,
  `PUBLICID` int,
  `JSRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFHQGZDYITEM` (
  `QID` int,
  `TYPE` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `JE` decimal(16,2),
  `XZCS` int,
  `XZCS_R` int,
  `XZCS_HY` int,
  `XZCS_HY_T` int,
  `XZTS` varchar(200),
  `XZTS_R` varchar(200),
  `XZTS_HY` varchar(200),
  `XZTS_HY_T` varchar(200),
  `BJ_JX` int,
  `NAME` varchar(200),
  `IMG` varchar(2000),
  `LOGO` varchar(2000),
  `DESCRIBE1` varchar(2000),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFHQGZDYITEM_KLX` (
  `HYKTYPE` int,
  `JLBH` int,
  `JF` decimal(16,2),
  `TYPE` int,
  `QID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFLPFFZX` (
  `YFFSL` int,
  `GZID` int,
  `LPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFLPFFZX_DAY` (
  `YFFSL` int,
  `GZID` int,
  `RQ` datetime,
  `LPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFLPFFZX_HY` (
  `YFFSL` int,
  `HYID` int,
  `GZID` int,
  `LPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFLPFFZX_HY_DAY` (
  `YFFSL` int,
  `HYID` int,
  `GZID` int,
  `RQ` datetime,
  `LPID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFYHQDHZX` (
  `YFFSL` int,
  `JLBH` int,
  `QID` int,
  `QLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFYHQDHZX_DAY` (
  `YFFSL` int,
  `JLBH` int,
  `RQ` datetime,
  `QID` int,
  `QLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFYHQDHZX_HY` (
  `YFFSL` int,
  `JLBH` int,
  `HYID` int,
  `QID` int,
  `QLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_JFYHQDHZX_HY_DAY` (
  `YFFSL` int,
  `JLBH` int,
  `HYID` int,
  `RQ` datetime,
  `QID` int,
  `QLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_KJMDGX` (
  `KJID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_LCSB` (
  `SBID` int,
  `MDID` int,
  `LCID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_LPKZCJL` (
  `JLBH` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `COUNT` int,
  `STATUS` int,
  `DJSJ` datetime,
  `TRANSID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_LPKZCJLITEM` (
  `JLBH` int,
  `CARDID` int,
  `JE` decimal(16,2),
  `CARDCODE` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_LP_LOVE` (
  `DYDJLBH` int,
  `LPID` int,
  `STATUS` int,
  `UNIONID` varchar(200),
  `DJSJ` datetime,
  `HYID` int,
  `QXSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MDDY` (
  `MDMC` varchar(200),
  `MDID` int,
  `MDMC_SHOW` varchar(200),
  `IMG` varchar(2000),
  `ADDRESS` varchar(2000),
  `SUBWAY` varchar(200),
  `DRIVE` varchar(200),
  `BUS` varchar(200),
  `TIME` varchar(200),
  `PHONE` varchar(200),
  `PARK` varchar(200),
  `YHXX` varchar(2000),
  `PAY` varchar(200),
  `IP` varchar(200),
  `MDNR` varchar(2000),
  `LAT` decimal(16,2),
  `LEN` decimal(16,2),
  `TITLE` varchar(2000),
  `CONTENT` varchar(2000),
  `CITYID` int,
  `BJ_SHOW` int,
  `MDDM` varchar(200),
  `PUBLICID` int,
  `GXSHDM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MDLCDEF` (
  `MDID` int,
  `LCID` int,
  `NAME` varchar(200),
  `IMG` varchar(2000),
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MDLCDEFITEM` (
  `LCID` int,
  `MDID` int,
  `IMGID` int,
  `INX` int,
  `IMG` varchar(2000),
  `URL` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MEMBERCARD` (
  `CODE` varchar(200),
  `HYID` int,
  `APPID` varchar(200),
  `HYKNO` varchar(200),
  `CARDID` varchar(200),
  `HYKTYPE` int,
  `INDATE` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MENU` (
  `DM` varchar(200),
  `ASKID` int,
  `NBDM` varchar(200),
  `NAME` varchar(200),
  `TYPE` int,
  `URL` varchar(2000),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MZKXX` (
  `CARDID` int,
  `CARDNO` varchar(200),
  `CARDTYPE` int,
  `CARDNAME` varchar(200),
  `HYID` int,
  `QCYE` decimal(16,2),
  `YE` decimal(16,2),
  `QCZKJE` decimal(16,2),
  `ZKJE` decimal(16,2),
  `JKRQ` datetime,
  `YXQ` datetime,
  `DJSJ` datetime,
  `DJR` int,
  `DJRMC` varchar(200),
  `KMID` int,
  `MDID` int,
  `STATUS` int,
  `CARDIMG` varchar(2000),
  `ZTID` int,
  `BJ_ZS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_MZK_JEZCLJL` (
  `JYBH` int,
  `CARDID` int,
  `CLSJ` datetime,
  `CLLX` int,
  `JLBH` int,
  `MDID` int,
  `ZY` varchar(200),
  `JFJE` decimal(16,2),
  `DFJE` decimal(16,2),
  `YE` decimal(16,2),
  `HYK_NO` varchar(200),
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `BILLID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVIGATIONDEF` (
  `ID` int,
  `NAME` varchar(200),
  `BJ_TY` int,
  `LX` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVIGATIONDEFITEM` (
  `TURNID` int,
  `INX` int,
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVIGATIONDEF_DETAIL` (
  `NAVIID` int,
  `INX` int,
  `NAME` varchar(200),
  `VIEWNAME` varchar(200),
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVIGATIONDEF_SHOW` (
  `SHOWID` int,
  `INX` int,
  `SHOWNAME` varchar(200),
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVIGATIONDEF_SHOWITEM` (
  `SHOWID` int,
  `INX` int,
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVTURNITEM` (
  `TURNID` int,
  `INX` int,
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVTURN_SHOW` (
  `SHOWID` int,
  `INX` int,
  `SHOWNAME` varchar(200),
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_NAVTURN_SHOWITEM` (
  `SHOWID` int,
  `INX` int,
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `ID` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_OPENCARDKLXDY` (
  `HYKTYPE` int,
  `MDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ORDERTOCRM` (
  `BILLID` int,
  `ORDERNO` varchar(200),
  `VIPID` int,
  `COUPONTYPE` int,
  `PROMOTIONID` int,
  `COUPONMONEY` decimal(16,2),
  `COUPONENDTIME` varchar(200),
  `STORECODE` varchar(200),
  `CASHIER` varchar(200),
  `BRIEF` varchar(2000),
  `STATUS` int,
  `LX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PARKJL` (
  `STATUS` int,
  `RCSJ` datetime,
  `DJSJ` datetime,
  `TCSC` int,
  `TCJE` decimal(16,2),
  `JYBH` int,
  `CPH` varchar(200),
  `ORDERNO` varchar(200),
  `MDID` int,
  `UNIONID` varchar(200),
  `HYID` int,
  `HYKTYPE` int,
  `HYKNO` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PARKJLITEM` (
  `JYBH` decimal(16,2),
  `ZFLX` decimal(16,2),
  `FKJE` decimal(16,2),
  `DKBZ` varchar(2000),
  `INX` int,
  `JSRQ` varchar(200),
  `DKSC` int,
  `GZBH` int,
  `JYLX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PARK_KLXJL` (
  `YJMSJ` datetime,
  `HYID` int,
  `GZID` int,
  `HYKTYPE` int,
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PARK_XFDKJL` (
  `HYID` int,
  `GZID` int,
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL` (
  `CLLX` int,
  `CODE` varchar(200),
  `OPENID` varchar(200),
  `JE` decimal(16,2),
  `GZJLBH` int,
  `HYKTYPE` int,
  `HYID` int,
  `PAYTIME` datetime,
  `STATUS` int,
  `PUBLICID` int,
  `REFUND` varchar(200),
  `REFUNDTIME` datetime,
  `HYK_NO` varchar(200),
  `UNIONID` varchar(200),
  `TRANSACTIONID` varchar(200),
  `WXPAYTIME` varchar(200),
  `DJSJ` datetime,
  `TIME_START` varchar(200),
  `TIME_END` varchar(200),
  `PREPAYID` varchar(200),
  `LIMIT1` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_BMQ` (
  `BMQID` int,
  `SL` int,
  `BILLMDID` int,
  `SETMONEY` decimal(16,2),
  `JSRQ` datetime,
  `CODE` varchar(200),
  `MZJE` decimal(16,2),
  `KSRQ` datetime,
  `MDID` int,
  `RZMDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_FFHYK` (
  `PAYHYKTYPE` int,
  `LBID` int,
  `CODE` varchar(200),
  `HYID` int,
  `MDID` int,
  `SETMONEY` decimal(16,2),
  `BILLMDID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_HYK` (
  `CODE` varchar(200),
  `HYID` int,
  `MDID` int,
  `SETMONEY` decimal(16,2),
  `BILLMDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_JFSC` (
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `HYID` int,
  `HYKTYPE` int,
  `MDID` int,
  `GZJLBH` int,
  `DHJF` decimal(16,2),
  `DHJE` decimal(16,2),
  `LPID` int,
  `LPSL` int,
  `LJYXQ` datetime,
  `THFS` int,
  `ICLFS` int,
  `CODE` varchar(200),
  `JYBH` int,
  `ADDRESSJLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_TM` (
  `PREPAYID` varchar(200),
  `CODE` varchar(200),
  `OPENID` varchar(200),
  `CLLX` int,
  `DJSJ` datetime,
  `HYID` int,
  `HYKTYPE` int,
  `HYK_NO` varchar(200),
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `GZJLBH` int,
  `JE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAYJL_YHQ` (
  `YHQID` int,
  `SL` int,
  `BILLMDID` int,
  `SETMONEY` decimal(16,2),
  `YHQJSRQ` datetime,
  `CODE` varchar(200),
  `YHQJE` decimal(16,2),
  `MDID` int,
  `RZMDID` int,
  `LIMIT1` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PAY_CLJL` (
  `CODE` varchar(200),
  `PUBLICID` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `GZJLBH` varchar(200),
  `JE` decimal(16,2),
  `CLLX` int,
  `HYKTYPE` int,
  `HYID` int,
  `HYK_NO` varchar(200),
  `CLSJ` datetime,
  `JYBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PLATENO` (
  `PLATENO` varchar(200),
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PSWJL` (
  `JLBH` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `PASSWORD` varchar(200),
  `DJSJ` datetime,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PUBLIC` (
  `ACCESSTOKEN` varchar(200),
  `TICKET` varchar(200),
  `TOKENTIME` varchar(200),
  `APITICKET` varchar(200),
  `BAND_MDID` int,
  `PUBLICID` int,
  `APPID` varchar(200),
  `OPEN_MDID` int,
  `FXDWID` int,
  `BJ_YJKK` int,
  `REG_IMG` varchar(2000),
  `PUBLICNAME` varchar(200),
  `XFTS_URL` varchar(2000),
  `APPSECRET` varchar(200),
  `BGDDDM` varchar(200),
  `BIND_IMG` varchar(2000),
  `GZDZ` varchar(2000),
  `ENCODINGAESKEY` varchar(200),
  `REG_BFIEF` varchar(200),
  `BAND_BRIEF` varchar(2000),
  `OPEN_HYKTYPE` int,
  `OPEN_KHQZ` varchar(200),
  `BJ_SHOWNUMBER` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PUBLIC_MD` (
  `MDID` int,
  `PUBLICID` int,
  `CHILEDMCHID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PZJFJL` (
  `JLBH` int,
  `HYID` int,
  `UNIONID` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `XSJE` decimal(16,2),
  `TJSJ` datetime,
  `STATUS` int,
  `IMG` varchar(2000),
  `JF` decimal(16,2),
  `SHSJ` datetime,
  `SHDM` varchar(200),
  `SHMC` varchar(200),
  `BZ` varchar(2000),
  `MDID` int,
  `MDMC` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_PZJFJL_IMG` (
  `JLBH` int,
  `INX` int,
  `IMGURL` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_QMQBGZDY` (
  `BZ` varchar(2000),
  `GZMC` varchar(200),
  `JSRQ` datetime,
  `KSRQ` datetime,
  `JLBH` int,
  `MDID` int,
  `GZJS` varchar(2000),
  `STATUS` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_QMQBGZDYITEM` (
  `XZCS_HY_T` int,
  `XZCS_HY` int,
  `XZCS_R` int,
  `XZTS_HY_T` varchar(200),
  `XZTS_HY` varchar(200),
  `XZTS_R` varchar(200),
  `XZCS` int,
  `XZTS` varchar(200),
  `JLBH` int,
  `TYPE` int,
  `QID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_QMQBGZDYITEM_KLX` (
  `PAYMONEY` decimal(16,2),
  `JLBH` int,
  `TYPE` int,
  `QID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SB` (
  `SBID` int,
  `SBMC` varchar(200),
  `IMG` varchar(2000),
  `LOGO` varchar(2000),
  `DZ` varchar(2000),
  `PHONE` varchar(200),
  `IP` varchar(200),
  `FLID` int,
  `MDID` int,
  `PUBLICID` int,
  `INX` int,
  `CONTENT` varchar(2000),
  `YWM` varchar(200),
  `BJ_TJ` int,
  `TITLE` varchar(2000),
  `BJ_SHOW` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SBDYJL` (
  `UNIONID` varchar(200),
  `SBID` int,
  `DYSJ` datetime,
  `STATUS` int,
  `QXSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SENDTEMPLATELMSG` (
  `STATUS` int,
  `SENDTIME` datetime,
  `JLBH` int,
  `TEMPLATE_TYPE` int,
  `OPENID` varchar(200),
  `FIRSTDATA` varchar(2000),
  `REMARKDATA` varchar(2000),
  `KEYDATA1` varchar(200),
  `KEYDATA2` varchar(200),
  `KEYDATA3` varchar(200),
  `KEYDATA4` varchar(200),
  `KEYDATA5` varchar(200),
  `KEYDATA6` varchar(200),
  `TEMPLATE_ID` varchar(200),
  `URL` varchar(2000),
  `MINIAPPID` varchar(200),
  `MINIPAGEPATH` varchar(2000),
  `MINIPROGRAM` varchar(200),
  `FORMID` varchar(200),
  `DJSJ` datetime,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SENDVERIGYCODE` (
  `UNIONID` varchar(200),
  `SJHM` varchar(200),
  `DJSJ` datetime,
  `YZM` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int,
  `JYBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SENDYHQMSG` (
  `ACTIVITYID` int,
  `JLBH` int,
  `MDID` int,
  `OPENID` varchar(200),
  `SENDTIME` datetime,
  `FORMID` varchar(200),
  `BJ_TX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SHARE` (
  `TITLE` varchar(2000),
  `DESCRIBE` varchar(2000),
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `PUBLICID` int,
  `LX` int,
  `BJ_SHARE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SHOW_KLX` (
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_SP` (
  `SHDM` varchar(200),
  `SPDM` varchar(200),
  `SPMC` varchar(200),
  `IMG` varchar(2000),
  `CONTENT` varchar(2000),
  `DZ` varchar(2000),
  `PHONE` varchar(200),
  `SPJG` varchar(200),
  `IP` varchar(200),
  `CS` int,
  `SPID` int,
  `SPCS` varchar(200),
  `MDID` int,
  `INX` int,
  `LOGO` varchar(2000),
  `SPJC` varchar(200),
  `SBID` int,
  `WX_MDID` int,
  `BJ_SHOW` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TCCDKDYD` (
  `GZID` int,
  `STATUS` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TCCDKGZ_KLX` (
  `MFSX_KLX` int,
  `GZID` int,
  `HYKTYPE` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TCGGDEF` (
  `GGJS` varchar(2000),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TEMPLATE` (
  `JLBH` int,
  `TEMPLATE_ID` varchar(200),
  `MINIAPPID` varchar(200),
  `MINIPAGEPATH` varchar(2000),
  `MINIPROGRAM` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TSJL` (
  `JLBH` int,
  `HYID` int,
  `TSLX` int,
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `TSRQ` datetime,
  `LXDH` varchar(200),
  `GKXM` varchar(200),
  `MDID` int,
  `OPENID` varchar(200),
  `TSNR` varchar(2000),
  `DJR` int,
  `DJRMC` varchar(200),
  `DJSJ` datetime,
  `STATUS` int,
  `CLYJ` varchar(200),
  `FKXX` varchar(2000),
  `ZXRQ` datetime,
  `HFJG` int,
  `HFRQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TSJL_IMG` (
  `JLBH` int,
  `INX` int,
  `IMGURL` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_TSLXDEF` (
  `LXMC` varchar(200),
  `LXID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_UNION` (
  `UNIONID` varchar(200),
  `MDID` int,
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_USER` (
  `STATUS` int,
  `DJSJ` datetime,
  `OPENID` varchar(200),
  `PUBLICID` int,
  `WX_NO` varchar(200),
  `QXSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_WEBFRAME` (
  `CODE` varchar(200),
  `MC` varchar(200),
  `YXBJ` int,
  `ENAME` varchar(200),
  `INX` int,
  `NOTETYPE` int,
  `URL` varchar(2000),
  `ROWCOUNTS` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_WORD_ZLOG` (
  `ID` int,
  `ASKID` int,
  `ASK` varchar(2000),
  `MSG` varchar(2000),
  `DJSJ` datetime,
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_WSXXGZDYD` (
  `JLBH` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `GZJS` varchar(2000),
  `STATUS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFCJ_XFJL` (
  `XFJLID` int,
  `BJ_SY` int,
  `SYCS` decimal(16,2),
  `JLBH` int,
  `UNIONID` varchar(200),
  `CJCS` decimal(16,2),
  `DJSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFL` (
  `XFLID` int,
  `XFLMC` varchar(200),
  `IMG` varchar(2000),
  `INX` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFDYD` (
  `GZID` int,
  `KSRQ` datetime,
  `JSRQ` datetime,
  `STATUS` int,
  `LJYXQ` datetime,
  `BZ` text,
  `MDID` int,
  `IMG_GAME` varchar(2000),
  `JLBH` int,
  `PUBLICID` int,
  `IMG_MAIN` varchar(2000),
  `URL_MAIN` varchar(2000),
  `IMG_GRB` varchar(2000),
  `URL_GRB` varchar(2000),
  `IMG_SHOW` varchar(2000),
  `URL_SHOW` varchar(2000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFDYDITEM_MD` (
  `MDID` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ` (
  `GZMC` varchar(200),
  `GZJS` varchar(2000),
  `XFLX` int,
  `XZSL` int,
  `XZTS` varchar(200),
  `XZSL_D` int,
  `XZTS_D` varchar(200),
  `XZSL_HY` int,
  `XZTS_HY` varchar(200),
  `XZSL_HY_D` int,
  `XZTS_HY_D` varchar(200),
  `XFCLFS` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_JXZS` (
  `LBID` int,
  `INX` int,
  `JXJS` varchar(2000),
  `CONTENT` varchar(2000),
  `IMG` varchar(2000),
  `URL` varchar(2000),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_LP` (
  `LBID` int,
  `JC` int,
  `FFSL` int,
  `WXZY` varchar(200),
  `XZSL_DAY` int,
  `WXTS_DAY` varchar(200),
  `RQ1` datetime,
  `RQ2` datetime,
  `SJ1` varchar(200),
  `SJ2` varchar(200),
  `GL` decimal(16,2),
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_LP_ITEM` (
  `JC` int,
  `VAL` int,
  `GZID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_SD` (
  `GZID` int,
  `SDID` int,
  `RQ1` datetime,
  `RQ2` datetime,
  `SJ1` varchar(200),
  `SJ2` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_SD_LP` (
  `LBID` int,
  `JC` int,
  `XZSL` int,
  `WXTS` varchar(200),
  `SDID` int,
  `XZTS` varchar(200),
  `GZID` int,
  `XH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_SD_LP_ITEM` (
  `JC` int,
  `INX` int,
  `RQ1` datetime,
  `RQ2` datetime,
  `SJ1` varchar(200),
  `SJ2` varchar(200),
  `GL` varchar(200),
  `GZID` int,
  `SDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_SHHT` (
  `GZID` int,
  `SHHTID` int,
  `JE` decimal(16,2),
  `CJCS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFGZ_XF` (
  `GZID` int,
  `XH` int,
  `JE` decimal(16,2),
  `CJCS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFJL` (
  `JC` int,
  `HYID` int,
  `LBID` int,
  `JLBH` int,
  `DJSJ` datetime,
  `UNIONID` varchar(200),
  `LJSJ` datetime,
  `STATUS` int,
  `LJYXQ` datetime,
  `JYBH` int,
  `MDID` int,
  `LJDD` varchar(200),
  `GZID` int,
  `RQ` datetime,
  `PUBLICID` int,
  `OPENID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ` (
  `YFFSL` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_DAY` (
  `YFFSL` int,
  `JLBH` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_DAY_SD` (
  `YFFSL` int,
  `GZID` int,
  `JC` int,
  `RQ` varchar(200),
  `SDID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_HY` (
  `YFFSL` int,
  `UNIONID` varchar(200),
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_HY_DAY` (
  `YFFSL` int,
  `UNIONID` varchar(200),
  `JLBH` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_JC` (
  `YFFSL` int,
  `JLBH` int,
  `JC` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFLPFFXZ_JC_DAY` (
  `YFFSL` int,
  `JLBH` int,
  `JC` int,
  `RQ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFL_ITEM` (
  `FLID` int,
  `XFLID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFZH` (
  `SYCS` int,
  `YCLCS` int,
  `CJCS` int,
  `JLBH` int,
  `UNIONID` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_XFZH_MX` (
  `JLBH` int,
  `UNIONID` varchar(200),
  `XFJLID` int,
  `SHSPFLID` int,
  `CJJE` decimal(16,2),
  `XFJE` decimal(16,2),
  `CJCS` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_YHQDQTX` (
  `BJ_TX` int,
  `JLBH` int,
  `HYID` int,
  `UNIONID` varchar(200),
  `PUBLICID` int,
  `OPENID` varchar(200),
  `YHQID` int,
  `YHQMC` varchar(200),
  `JE` decimal(16,2),
  `JSRQ` datetime,
  `SENDTIME` datetime,
  `HYK_NO` varchar(200),
  `HY_NAME` varchar(200),
  `HYKNAME` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_YYHD_LOVE` (
  `DJSJ` datetime,
  `ID` int,
  `STATUS` int,
  `UNIONID` varchar(200),
  `HYID` int,
  `QXSJ` datetime
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ZLOG` (
  `NBDM` varchar(200),
  `DJSJ` datetime,
  `NAME` varchar(200),
  `OPENID` varchar(200),
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `WX_ZSJFGZ` (
  `LXID` int,
  `ZSJF` decimal(16,2),
  `XGCS` int,
  `JLBH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQCODE` (
  `YHQCODE` varchar(200),
  `YHQID` int,
  `YHQMZ` decimal(16,2),
  `BEGINDATE` datetime,
  `ENDDATE` datetime,
  `CXID` int,
  `MDID_FQ` int,
  `FQSJ` datetime,
  `STATUS` int,
  `HYID` int,
  `BMQID` int,
  `BMQFFDH` int,
  `BMQFFGZID` int,
  `UNIONID` varchar(200),
  `BJ_CHANNEL` int,
  `LBID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQCODE_CLJL` (
  `JYBH` int,
  `CLLX` int,
  `CLSJ` datetime,
  `MDID` int,
  `SKYDM` varchar(200),
  `YHQCODE` varchar(200),
  `JFJE` decimal(16,2),
  `DFJE` decimal(16,2),
  `ZY` varchar(200),
  `YHQMZ` int,
  `JZRQ` datetime,
  `JYID` int,
  `LMSHID` int,
  `BMQID` int,
  `JLBH` int,
  `YE` decimal(16,2),
  `BJ_JEZH` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQCODE_JEZH` (
  `YHQCODE` varchar(200),
  `YE` decimal(16,2),
  `JYDJJE` decimal(16,2),
  `TM` bigint
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQCODE_YEBD` (
  `BDSJ` datetime,
  `DAC` varchar(200),
  `YHQCODE` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQDEF` (
  `YHQMC` varchar(200),
  `YHQID` int,
  `ISCODED` varchar(200),
  `CODELEN` int,
  `CODEPRE` varchar(200),
  `CODESUF` varchar(200),
  `BJ_CXYHQ` int,
  `FS_YQMDFW` int,
  `LIMIT1` varchar(200)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YHQTPSC` (
  `IMG` varchar(2000),
  `SHOWNAME` varchar(200),
  `SYSM` varchar(2000),
  `YHQID` int,
  `PUBLICID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS `YYDY` (
  `XM` varchar(200),
  `YYID` int
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
