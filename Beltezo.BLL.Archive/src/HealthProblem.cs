/*
 * Builds and saves chronic-disease follow-up records for a patient through HealthProblemDAL.
 * GetFollowUpDefaultValuesInFinishVisit fills the caller's DataTable by reference. If the default
 * row already carries a follow-up number, the table is returned as loaded. Otherwise the row gets
 * phone contact, the class, the current time and a next date three months on, then lifestyle
 * values from the last record, vitals and symptom flags from the visit's diagnosis XML, and up to
 * four or six medication slots. SaveFollowUp takes such a table back, updates the stored record or
 * creates one with a new sequence number, and copies the editable columns across before writing.
 */
using System;
using System.Data;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;
using Beltezo.FrameWork.Database;
using System.Xml.Linq;
using Beltezo.FrameWork.XML;
using Beltezo.BLL.Common.Utility;

namespace Beltezo.BLL.Archive
{
    public class HealthProblem
    {
        #region 慢病随访
        /// <summary>
        /// 获取默认值
        /// </summary>
        public int GetFollowUpDefaultValuesInFinishVisit(long orgID, long visitNo, long sickID, long staffCode, int followUpClass, ref DataTable dt)
        {
            // dt is replaced by the DAL result, so any table the caller passed in is dropped.
            // Every later write goes to its first row, so the DAL result must hold at least one
            // row.
            HealthProblemDAL healthProblemDAL = new HealthProblemDAL();
            dt = healthProblemDAL.GetFollowUpBaseDefaultValue(orgID, sickID, staffCode, followUpClass);

            // A positive FOLLOWUP_NO means a saved follow-up already exists, so the loaded values
            // are returned and none of the defaults below are applied.
            if (dt.Rows[0]["FOLLOWUP_NO"].IsNotNull() && dt.Rows[0]["FOLLOWUP_NO"].To<long>() > 0)
            {
                return 0;
            }

            dt.Rows[0]["FOLLOWUP_WAY"] = (int)FollowupWay.Tel;
            dt.Rows[0]["FOLLOWUP_CLASS"] = followUpClass;
            dt.Rows[0]["FOLLOWUP_TIME"] = System.DateTime.Now;
            // The default next follow-up is three calendar months after the current time.
            dt.Rows[0]["FOLLOWUP_NEXTTIME"] = System.DateTime.Now.AddMonths(3);

            // Lifestyle and compliance answers are carried over from the patient's most recent
            // follow-up, looked up by sickID alone. With no earlier record, these columns keep
            // what the default query returned.
            DataTable dtlastRecord = healthProblemDAL.GetLastFollowUpRecord(sickID);
            #region 初诊和复诊的问诊记录填充
            if (dtlastRecord.Rows.Count > 0)
            {
                dt.Rows[0]["WEIGHT"] = dtlastRecord.Rows[0]["WEIGHT"];
                dt.Rows[0]["HEIGHT"] = dtlastRecord.Rows[0]["HEIGHT"];
                dt.Rows[0]["BMI"] = dtlastRecord.Rows[0]["BMI"];
                dt.Rows[0]["SOMKING"] = dtlastRecord.Rows[0]["SOMKING"];
                dt.Rows[0]["SOMKING_EXP"] = dtlastRecord.Rows[0]["SOMKING_EXP"];
                dt.Rows[0]["DRINK"] = dtlastRecord.Rows[0]["DRINK"];
                dt.Rows[0]["DRINK_EXP"] = dtlastRecord.Rows[0]["DRINK_EXP"];
                dt.Rows[0]["TIMES_WEEK"] = dtlastRecord.Rows[0]["TIMES_WEEK"];
                dt.Rows[0]["MINS_TIMES"] = dtlastRecord.Rows[0]["MINS_TIMES"];
                dt.Rows[0]["TIMES_WEEK_EXP"] = dtlastRecord.Rows[0]["TIMES_WEEK_EXP"];
                dt.Rows[0]["MINS_TIMES_EXP"] = dtlastRecord.Rows[0]["MINS_TIMES_EXP"];

                //增加依从性情况
                dt.Rows[0]["COMPLIANCE_STATE"] = dtlastRecord.Rows[0]["COMPLIANCE_STATE"];
                dt.Rows[0]["PSYCHOLOGY_STATE"] = dtlastRecord.Rows[0]["PSYCHOLOGY_STATE"];
                dt.Rows[0]["SALT_SITUATION"] = dtlastRecord.Rows[0]["SALT_SITUATION"];
                dt.Rows[0]["STAPLE_FOOD_WEIGHT"] = dtlastRecord.Rows[0]["STAPLE_FOOD_WEIGHT"];
            }

            // Vitals and symptoms come from the diagnosis stored as XML for this org, patient and
            // visit. Each value is copied only when its element under root has a value, so a
            // missing element leaves the default column unchanged.
            string sickDiagnose = healthProblemDAL.GetSickDiagnose(orgID, sickID, visitNo);
            if (sickDiagnose.IsNotNull())
            {
                XDocument xDoc = XDocument.Parse(sickDiagnose);
                if (XDocumentExten.GetXElementValue(xDoc, "root", "BLOOD_PRESSURE_FIRST").IsNotNull())
                {
                    // BLOOD_PRESSURE_FIRST goes to SYSTOLIC and BLOOD_PRESSURE_SECOND goes to
                    // DIASTOLIC.
                    dt.Rows[0]["SYSTOLIC"] = XDocumentExten.GetXElementValue(xDoc, "root", "BLOOD_PRESSURE_FIRST");
                }

                if (XDocumentExten.GetXElementValue(xDoc, "root", "BLOOD_PRESSURE_SECOND").IsNotNull())
                {
                    dt.Rows[0]["DIASTOLIC"] = XDocumentExten.GetXElementValue(xDoc, "root", "BLOOD_PRESSURE_SECOND");
                }

                if (XDocumentExten.GetXElementValue(xDoc, "root", "BS_FPG").IsNotNull())
                {
                    dt.Rows[0]["FASTING_BLOOD_GLUCOSE"] = XDocumentExten.GetXElementValue(xDoc, "root", "BS_FPG");
                }

                if (XDocumentExten.GetXElementValue(xDoc, "root", "HEART_RATE").IsNotNull())
                {
                    dt.Rows[0]["HEART_RATE"] = XDocumentExten.GetXElementValue(xDoc, "root", "HEART_RATE");
                }

                if (XDocumentExten.GetXElementValue(xDoc, "root", "SYMPTON").IsNotNull())
                {
                    // SYMPTON holds one string of phrases, each ending in a full-width semicolon.
                    // A substring search for each phrase sets its flag column to 1. Flags are
                    // never cleared here, and some columns are set by two phrases: 头晕； and 头痛；
                    // both set SYMPTOM_DIZZINESS, so either one alone gives 1.
                    String symptom = XDocumentExten.GetXElementValue(xDoc, "root", "SYMPTON");
                    // The semicolon is part of the match, so a phrase without its trailing
                    // semicolon is not detected.
                    if (symptom.IndexOf("无明显不适；") >= 0)
                    {
                        dt.Rows[0]["ASYMPTOMATIC"] = 1;
                    }
                    if (symptom.IndexOf("胸闷；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_PALPITATION"] = 1;
                    }

                    if (symptom.IndexOf("四肢麻木；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_HAND_FOOT_NUMBNESS"] = 1;
                    }

                    if (symptom.IndexOf("头晕；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_DIZZINESS"] = 1;
                    }

                    if (symptom.IndexOf("头痛；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_DIZZINESS"] = 1;
                    }

                    if (symptom.IndexOf("耳鸣；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_DAZZLE_TINNITUS"] = 1;
                    }

                    if (symptom.IndexOf("眼花；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_DAZZLE_TINNITUS"] = 1;
                    }

                    if (symptom.IndexOf("下肢浮肿；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_JOINT_GALL"] = 1;
                    }

                    if (symptom.IndexOf("呼吸困难；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_DYSPNEA"] = 1;
                    }

                    if (symptom.IndexOf("体重下降；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_WEIGHT_LOSS"] = 1;
                    }

                    if (symptom.IndexOf("恶心呕吐；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_NAUSEA_VOMITING"] = 1;
                    }

                    if (symptom.IndexOf("鼻衄；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_BINV_BLEEDING"] = 1;
                    }

                    if (symptom.IndexOf("多食；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_POLYPHAGIA"] = 1;
                    }

                    if (symptom.IndexOf("多饮；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_POLYDIPSIA"] = 1;
                    }

                    if (symptom.IndexOf("多尿；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_POLYURIA"] = 1;
                    }

                    if (symptom.IndexOf("视力模糊；") >= 0)
                    {
                        dt.Rows[0]["SYMPTOM_BLURRED_VISION"] = 1;
                    }
                }
            }
            #endregion

            #region 处置
            // Medication slots are filled from the visit's prescription rows in query order. Any
            // other followUpClass leaves every slot at its default.
            DataTable dtPhysicScale = healthProblemDAL.GetSickPhysicRecord(orgID, visitNo);
            if (followUpClass == (int)FollowupClass.HighBloodPressure)
            {
                // Hypertension uses slots 1 to 4. Rows beyond four are dropped, and when there are
                // fewer rows the remaining slots stay as they were. Slot n writes PHYSIC_NAMEn,
                // PHYSIC_DOSEn, PHYSIC_UNITn, PHYSIC_UNITn_NAME and FREQUENCYn.
                for (int i = 0; i < 4 && i < dtPhysicScale.Rows.Count; i++)
                {
                    dt.Rows[0]["PHYSIC_NAME" + (i + 1)] = dtPhysicScale.Rows[i]["ITEM_NAME"];
                    dt.Rows[0]["PHYSIC_DOSE" + (i + 1)] = dtPhysicScale.Rows[i]["ITEM_QUANTITY"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1)] = dtPhysicScale.Rows[i]["ITEM_UNIT"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1) + "_NAME"] = dtPhysicScale.Rows[i]["ITEM_UNIT_NAME"];
                    dt.Rows[0]["FREQUENCY" + (i + 1)] = dtPhysicScale.Rows[i]["FREQUENCY"];
                }
            }
            else if (followUpClass == (int)FollowupClass.Diabetes)
            {
                DataView dvPhysicScale = dtPhysicScale.AsDataView();
                // Diabetes splits rows by INSULIN_FLAG: non-insulin drugs fill slots 1 to 3 and
                // insulin fills slots 4 to 6. With five non-insulin rows and two insulin rows,
                // slots 1 to 3 get the first three non-insulin rows, slots 4 and 5 get the insulin
                // rows, and slot 6 is unchanged.
                dvPhysicScale.RowFilter = "INSULIN_FLAG = 0";
                for (int i = 0; i < 3 && i < dvPhysicScale.Count; i++)
                {
                    dt.Rows[0]["PHYSIC_NAME" + (i + 1)] = dvPhysicScale[i]["ITEM_NAME"];
                    dt.Rows[0]["PHYSIC_DOSE" + (i + 1)] = dvPhysicScale[i]["ITEM_QUANTITY"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1)] = dvPhysicScale[i]["ITEM_UNIT"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1) + "_NAME"] = dvPhysicScale[i]["ITEM_UNIT_NAME"];
                    dt.Rows[0]["FREQUENCY" + (i + 1)] = dvPhysicScale[i]["FREQUENCY"];
                }
                // Changing RowFilter re-filters the same view, so the index restarts at 0 over the
                // insulin rows. The +3 offset moves them past the non-insulin slots.
                dvPhysicScale.RowFilter = "INSULIN_FLAG = 1";
                for (int i = 0; i < 3 && i < dvPhysicScale.Count; i++)
                {
                    dt.Rows[0]["PHYSIC_NAME" + (i + 1 + 3)] = dvPhysicScale[i]["ITEM_NAME"];
                    dt.Rows[0]["PHYSIC_DOSE" + (i + 1 + 3)] = dvPhysicScale[i]["ITEM_QUANTITY"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1 + 3)] = dvPhysicScale[i]["ITEM_UNIT"];
                    dt.Rows[0]["PHYSIC_UNIT" + (i + 1 + 3) + "_NAME"] = dvPhysicScale[i]["ITEM_UNIT_NAME"];
                    dt.Rows[0]["FREQUENCY" + (i + 1 + 3)] = dvPhysicScale[i]["FREQUENCY"];
                }
            }
            #endregion

            // Both paths return 0; the result reaches the caller only through dt.
            return 0;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public int SaveFollowUp(long orgID, long sickID, long staffCode, DataTable dtTemp)
        {
            // Only the first row of dtTemp is read. An empty table is rejected before any database
            // access.
            if (!(dtTemp.Rows.Count > 0))
            {
                throw new BeltezoException("随访记录为空，请联系管理员！");
            }

            HealthProblemDAL healthProblemDAL = new HealthProblemDAL();

            // FOLLOWUP_NO picks the path: a positive number updates that record, and anything else
            // creates a new one.
            long followUpNO = dtTemp.Rows[0]["FOLLOWUP_NO"].To<long>();
            
            #region 添加及更新Record数据

            // On the update path, the first returned row is taken as the stored record. On the
            // insert path, a row is appended, but the copy loop still writes to dt.Rows[0]. That
            // path therefore needs this query to return no rows for a non-positive number.
            var dt = healthProblemDAL.GetFollowUpRecord(orgID, followUpNO);

            if (followUpNO > 0)
            {
                // The copy loop runs afterwards and does not skip these columns, so a MODIFY_TIME
                // or MODIFY_OPERATOR value in dtTemp replaces what is set here.
                dt.Rows[0]["MODIFY_TIME"] = System.DateTime.Now;
                dt.Rows[0]["MODIFY_OPERATOR"] = staffCode;
            }
            else
            {
                DataRow row = dt.NewRow();
                row["ORG_ID"] = orgID;
                row["SICK_ID"] = sickID;
                // The key comes from the database sequence, not from dtTemp, and a new record
                // starts with the EditOverdue status.
                row["FOLLOWUP_NO"] = Utility.GetSequenceNo("HYGIENE_FOLLOWUP_NO_SEQ");
                row["CREATE_TIME"] = System.DateTime.Now;
                row["CREATE_OPERATOR"] = staffCode;
                row["FOLLOWUP_STATUS"] = (int)FollowupStatus.EditOverdue;
                dt.Rows.Add(row);
            }

            // Copies each stored-record column that dtTemp also has, except key, patient and
            // creation columns, which keep the values set above. True is saved as 1, and both
            // False and an absent value clear the column. For example, SYMPTOM_DIZZINESS=true is
            // saved as 1, and HEART_RATE=72 is copied unchanged.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].ColumnName == "ORG_ID") continue;
                if (dt.Columns[i].ColumnName == "FOLLOWUP_NO") continue;
                if (dt.Columns[i].ColumnName == "CREATE_TIME") continue;
                if (dt.Columns[i].ColumnName == "CREATE_OPERATOR") continue;
                if (dt.Columns[i].ColumnName == "FOLLOWUP_STATUS") continue;
                if (dt.Columns[i].ColumnName == "SICK_ID") continue;
                if (dtTemp.Columns.IndexOf(dt.Columns[i].ColumnName) >= 0)
                {
                    if (dtTemp.Rows[0][dt.Columns[i].ColumnName].IsNotNull())
                    {
                        // The test uses the string form, so any value whose ToString is exactly
                        // True or False is handled as a boolean, whatever the column type.
                        if (dtTemp.Rows[0][dt.Columns[i].ColumnName].ToString() == "True")
                        {
                            dt.Rows[0][dt.Columns[i].ColumnName] = 1;
                        }
                        else if (dtTemp.Rows[0][dt.Columns[i].ColumnName].ToString() == "False")
                        {
                            dt.Rows[0][dt.Columns[i].ColumnName] = DBNull.Value;
                        }
                        else
                        {
                            dt.Rows[0][dt.Columns[i].ColumnName] = dtTemp.Rows[0][dt.Columns[i].ColumnName];
                        }
                    }
                    else
                    {
                        dt.Rows[0][dt.Columns[i].ColumnName] = DBNull.Value;
                    }
                }
            }
            // The insert or update is written back in one call for the whole table.
            healthProblemDAL.UpdateDataTable(dt);

            #endregion
            return 0;
        }
        #endregion

        private HealthProblemDAL _myDAL = new HealthProblemDAL();
    }
}
