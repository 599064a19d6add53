/*
 * Edits the connector's settings through a web form and can drop a request file for actuals into a
 * folder. Page_Load makes a new Configuration on every request, but it only calls Reload and
 * copies stored values into the controls on the first request. On a postback the controls keep the
 * values the user posted, and the button handlers read them. B_WriteXML_Click passes each
 * control's value to a Configuration setter and then persists everything with one writeConfigData
 * call. B_StartExport_Click never touches config: it builds its XML only from the current dates,
 * unit and drop folder fields. Every outcome, success or error, is reported as text in TB_Alert.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Project.LanteRia.SAP;
using System.Xml;
using System.Security.Cryptography;

namespace SAPConnectorAdmin
{
    public class Admin_SAP_Connector : System.Web.UI.Page
    {
        /// <summary>
        /// Control fields are matched by name to the page markup. Many labels are only declared
        /// here; the handlers below read and write the inputs, the checkboxes and TB_Alert.
        /// </summary>
        protected Label L_ProjectServerAdress;
        protected TextBox T_ProjectServerAdress;
        protected Label L_LogLevel;
        protected DropDownList D_LogLevel;
        protected Label Label1;
        protected TextBox T_DropFolder;
        protected Label L_SAPSchemaFilePath;
        protected TextBox T_SAPSchemaFilePath;
        protected Label L_SAPProjectID;
        protected DropDownList D_SAPProjectID;
        protected CompareValidator CompareValidator3;
        protected Label L_ResponsibleNo;
        protected DropDownList D_ResponsibleNo;
        protected CompareValidator CompareValidator4;
        protected Label L_PlantID;
        protected DropDownList D_PlantID;
        protected CompareValidator CompareValidator5;
        protected Label L_OrderID;
        protected DropDownList D_OrderID;
        protected CompareValidator CompareValidator6;
        protected Label L_WBSElementID;
        protected DropDownList D_WBSElementID;
        protected Label L_StartDate2;
        protected CheckBox CB_StartDate2;
        protected Label L_StandardRate;
        protected TextBox TB_StandardRate;
        protected Label L_OvertimeRate;
        protected TextBox TB_OvertimeRate;
        protected Label L_NameBegin;
        protected DropDownList D_NameBegin;
        protected Label L_NameEnd;
        protected DropDownList D_NameEnd;
        protected Label L_Domain1;
        protected TextBox T_Domain1;
        protected Label L_nameBeginFunction;
        protected DropDownList D_NameBeginFunction;
        protected Label L_NameEnd2;
        protected DropDownList D_NameEnd2;
        protected CheckBox CB_ActivateRes;
        protected Label L_XMLLogPath;
        protected TextBox T_XMLLogPath;
        protected Label L_StartDateExport;
        protected TextBox T_StartDateExport;
        protected CompareValidator CompareValidator1;
        protected Label L_TaskSAPID;
        protected DropDownList D_TaskSAPID;
        protected Label Label3;
        protected TextBox T_StyleInputPath;
        protected Label Label4;
        protected TextBox T_StyleOutputPath;
        protected TextBox TB_Alert;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected ValidationSummary ValidationSummary1;
        protected Label Label2;
        protected TextBox T_EventlogHR;
        protected Label Label5;
        protected TextBox T_EventlogCO;
        protected Label L_ActivateResources;
        protected TextBox T_ProjectPublishName;
        protected Label Label7;
        protected Label Label8;
        protected DropDownList D_NameBegin1;
        protected Label L_NameEndFunction;
        protected DropDownList D_NameEndFunction;
        protected Label L_IncludeNTAccount;
        protected CheckBox CB_IncludeNTAc;
        protected Label L_Separator2;
        protected TextBox T_Separator2;
        protected Label L_Separator;
        protected Label L_Domain;
        protected TextBox T_Separator;
        protected TextBox T_Domain;
        protected Label L_DeactivateResources;
        protected CheckBox CB_DeactRes;
        protected Label L_OrgUnitFieldID;
        protected DropDownList D_OrgUnitFieldID;
        protected Label L_IsManagerFieldID;
        protected DropDownList D_IsManagerFieldID;
        protected Label L_EndDateExport;
        protected TextBox T_EndDateExport;
        protected Label Label6;
        protected TextBox T_EventlogFI;
        protected Label L_Unit;
        protected DropDownList D_Unit;
        protected Button B_StartExport;
        protected Button B_WriteXML;
        protected CompareValidator CompareValidator7;
        protected CompareValidator CompareValidator2;
        protected Label Label9;
        protected DropDownList D_SAPFieldID;
        protected DropDownList D_ResourcenSAPID;

        /// <summary>
        /// This is replaced in Page_Load on every request, so it carries no state between
        /// postbacks. The button handlers can rely on it because Load runs before postback click
        /// events in the page lifecycle.
        /// </summary>
        private Configuration config = null;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The outer try covers the Configuration constructor and every getter. The first
            // failure stops filling, so the controls after it keep their markup defaults, and only
            // the message appears in TB_Alert.
            try
            {
                config = new Configuration();

                if (!IsPostBack)
                {
                    // Filling happens only on the first request. If the controls were refilled on
                    // postbacks, stored values would overwrite the user's edits before the save
                    // handler reads them.
                    config.Reload();

                    //connection settings
                    T_ProjectServerAdress.Text = config.GetConfigProjectServerURL();                    //project server path
                    // If a stored value is not one of the list's items, assigning SelectedValue
                    // can throw. That ends loading through the outer catch.
                    D_LogLevel.SelectedValue = config.GetConfigLoggingLevel();                          //logging level
                    T_DropFolder.Text = config.GetConfigSYDropDownFolderPath();    
                    string pubnameTemp = config.GetConfigCOProjectReformatValue("DESCRIPTION");
                    // A leading dot in the stored DESCRIPTION value is hidden from the user. The
                    // save handler strips it again, so a stored ".X" is written back as "X" after
                    // the next save.
                    if (pubnameTemp.StartsWith("."))
                    {
                        pubnameTemp = pubnameTemp.Substring(1);
                    }
                    T_ProjectPublishName.Text = pubnameTemp;           //Project Name for Publish after Import with PS-Mask
                    // These two resource field IDs are compared after saving; a mismatch adds a
                    // warning to the success message.
                    D_SAPFieldID.SelectedValue = config.GetHRSAPIDFieldID();
                    D_ResourcenSAPID.SelectedValue = config.GetFIRessourceSAPIDCustomField();

                    //WB settings: -------HR----------------
                    TB_StandardRate.Text = config.GetHRStandardRate();                                //default standard rate                       
                    TB_OvertimeRate.Text = config.GetHROvertimeRate();                                //default overtimerate

                    //email building
                    D_NameBegin.SelectedValue = config.GetHREmailFormulaNameBegin();    //email name begin source
                    D_NameEnd.SelectedValue = config.GetHREmailFormulaNameEnd(); //email name end source
                    T_Separator.Text = config.GetHREmailFormulaSeparator();                  //seperator
                    T_Domain.Text = config.GetHREmailFormulaDomain();                        // domain

                    //ntaccount building
                    T_Domain1.Text = config.GetHRNTAccountFormulaDomain();                        // domain
                    D_NameBegin1.SelectedValue = config.GetHRNTAccountFormulaNameBegin();   //ntaccount name begin fiel
                    D_NameBeginFunction.SelectedValue = config.GetHRNTAccountFormulaNameBeginFunction();    //ntaccount function for name begin    
                    T_Separator2.Text = config.GetHRNTAccountFormulaSeparator();   //seperator                   
                    D_NameEnd2.SelectedValue = config.GetHRNTAccountFormulaNameEnd();    //ntaccount name end field                   
                    D_NameEndFunction.SelectedValue = config.GetHRNTAccountFormulaNameEndFunction();    //ntaccount function for name end
                    CB_ActivateRes.Checked = config.GetHRActivateResources();                          //activate resources when importing message
                    CB_DeactRes.Checked = config.GetHRDeactivateResources();                            //deactivate leaving resources
                    CB_IncludeNTAc.Checked = config.GetHRIncludeNTAccount();                            //include NTAccount field when building email
                    D_OrgUnitFieldID.SelectedValue = config.GetHROrganisationUnitFieldID();                    //org unit customfield
                    D_IsManagerFieldID.SelectedValue = config.GetHRIsManagerFieldID();                         //managerflag field
                    T_XMLLogPath.Text = config.GetHRXMLLogPath();
                   

                    


                    //common*
                    T_SAPSchemaFilePath.Text = config.GetConfigSAPSchemaFilePath();                                          //directory of schema file
                    T_EventlogCO.Text = config.GetConfigCOLoggingName();                                    //Eventlog CO Destination name

                    //CO----------------------------------------
                    D_SAPProjectID.SelectedValue = config.GetCOProjectCostumFieldID("PROJECT_DEFINITION");    //SAP Project Identifier for Project mapping
                    D_ResponsibleNo.SelectedValue = config.GetCOProjectCostumFieldID("RESPONSIBLE_NO");                   //Projectowner customfield ID
                    D_PlantID.SelectedValue = config.GetCOProjectCostumFieldID("PLANT");                            //Projektgesellschaft  customfield ID
                    D_WBSElementID.SelectedValue = config.GetCOTaskCostumFieldID("WBS_ELEMENT");                    //WBSID customfield ID
                    D_OrderID.SelectedValue = config.GetCOAdditionalTaskCostumFieldID("ORDER");                       //SAP Order identifier for Task mapping
                    // Set start date checkbox (constraint type needs to be = 4)
                    if (!config.GetCOTaskConstraintType("WBS_BASIC_START_DATE").Equals(""))
                    {
                        CB_StartDate2.Checked = true;
                    }
                    // -------FI-------------------------------
                    T_EventlogFI.Text = config.GetConfigFILoggingName();                            //Eventlog FI Destination name
                   
                    // This inner try isolates the date parsing, so a missing or malformed date
                    // leaves the date box blank but still lets the FI fields below load.
                    try
                    {
                        // The stored form is yyyyMMdd followed by a time part, and only the first
                        // eight characters are used. For example, yyyyMMdd000000 becomes
                        // yyyy-MM-dd. A value shorter than eight characters makes Substring throw.
                        // If only the end date fails, the start box stays filled.
                        string startTemp = config.getFIRequestStartDate();
                        this.T_StartDateExport.Text = startTemp.Substring(0, 4) + "-" + startTemp.Substring(4, 2) + "-" + startTemp.Substring(6, 2);
                        string endTemp = config.getFIRequestEndDate();
                        this.T_EndDateExport.Text = endTemp.Substring(0, 4) + "-" + endTemp.Substring(4, 2) + "-" + endTemp.Substring(6, 2);
                    }
                    catch (Exception) { }

                    
                    
                    D_TaskSAPID.SelectedValue = config.GetFITaskSAPIDCustomField();                                       //customid number for SAP task id (field id, task id, ext task id)
                    D_Unit.SelectedValue = config.GetConfigFIUnitFormat();                                  // Unit (D|H)
                    T_StyleInputPath.Text = config.GetConfigFIStyleSheetPath();                             //input path for stylesheet
                    T_StyleOutputPath.Text = config.GetConfigOutputFilePath();                              //output path for stylesheet
                }
            }
            catch (Exception f)
            {
                TB_Alert.Text = "Error occured while trying to load config: " + f.Message.Replace("'", "");
            }
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Attaches both button handlers and Page_Load. Without these subscriptions the buttons
        /// would post back, but no save or export would run.
        /// </summary>
        private void InitializeComponent()
        {
            this.B_WriteXML.Click += new System.EventHandler(this.B_WriteXML_Click);
            this.B_StartExport.Click += new System.EventHandler(this.B_StartExport_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Every setter runs before writeConfigData, so any exception in the chain skips the write
        /// and nothing is persisted. Only the error text is shown. The values come from the posted
        /// controls, not from the stored config.
        /// </summary>
        protected void B_WriteXML_Click(object sender, EventArgs e)
        {
            try
            {
                //set changes----------------------------------
                config.SetConfigsYProjectServerAddress(T_ProjectServerAdress.Text);     //project server address
                config.SetConfigSYLoggingLevel(D_LogLevel.SelectedValue);               //logging level
                config.SetConfigSYDropDownFolderPath(T_DropFolder.Text);
                // The leading dot is stripped the same way Page_Load does, so the value is stored
                // without it whether or not the user typed one.
                string pubNameTemp = T_ProjectPublishName.Text;
                if (pubNameTemp.StartsWith("."))
                {
                    pubNameTemp = pubNameTemp.Substring(1);
                }
                config.SetConfigCOProjectReformatValue(pubNameTemp, "DESCRIPTION");

                //HR
                config.SetConfigHRControlSAPIDFieldID(this.D_SAPFieldID.SelectedValue);
                config.SetConfigFIRessourceSAPIDCustomField(this.D_ResourcenSAPID.SelectedValue);

                //common---------------                
                config.SetConfigSYSAPSchemaPath(T_SAPSchemaFilePath.Text);              //directory of schema file
                config.SetConfigCOLoggingDestName(T_EventlogCO.Text);                   //CO Eventlog Destination name



                //---------CO------------------------------
                config.SetConfigCOProjectCustomField(D_SAPProjectID.SelectedValue, "PROJECT_DEFINITION", "5");                                    //customid number for SAP project id
                config.SetConfigCOProjectCustomField(D_ResponsibleNo.SelectedValue, "RESPONSIBLE_NO", "5");                                                   //customid number for project owner
                config.SetConfigCOProjectCustomField(D_PlantID.SelectedValue, "PLANT", "5");                                                          //customid number for plant
                // The WBS element selection is stored twice. It goes in as a task field under the
                // key from GetSAPTaskID and as an additional task field under the key from
                // GetSAPTaskExtID, so both keys always end up with the same field ID.
                config.SetConfigCOTaskCustomField(D_WBSElementID.SelectedValue, config.GetSAPTaskID(), "5");                                                    //customid number for wbs element id (ext de-identifier)
                config.SetConfigCOAdditionalTaskCustomField(D_OrderID.SelectedValue, "ORDER", "5");                                                 //customid number for order number
                config.SetConfigCOAdditionalTaskCustomField(D_WBSElementID.SelectedValue, config.GetSAPTaskExtID(), "5");      

                // Set or unset startdate in PS if checkbox is checked or unchecked
                if (CB_StartDate2.Checked)
                {
                    config.SetConfigCOTaskConstraint("4", "WBS_BASIC_START_DATE");
                }
                else
                {
                    config.SetConfigCOTaskConstraint("", "WBS_BASIC_START_DATE");
                }
               

               



                //WB settings---------------------------------------------
                config.SetConfigHRDefaultsStandardRate(TB_StandardRate.Text);                               //standard rate default
                config.SetConfigHRDefaultsOvertimeRate(TB_OvertimeRate.Text);                               //overtimerate default

                //email building
                config.SetConfigHREmailNameBegin(D_NameBegin.SelectedValue);                           //email name begin component
                config.SetConfigHREMailNameEnd(D_NameEnd.SelectedValue);                             //email name end component
                config.SetConfigHREmailSeparator(T_Separator.Text);                                     //seperator
                config.SetConfigHREmailDomain(T_Domain.Text);                                           //domain

                //ntaccount building
                config.SetConfigHRNTDomain(T_Domain1.Text);                                             //domain
                config.SetConfigHRNTNameBegin(D_NameBegin1.SelectedValue);                              //nt name begin component
                config.SetConfigHRNTNameBeginFunction(D_NameBeginFunction.SelectedValue);               //function for nt name begin
                config.SetConfigHRNTSeparator(T_Separator2.Text);                                        //seperator
                config.SetConfigHRNTNameEnd(D_NameEnd2.SelectedValue);                               //nt name end component
                config.SetConfigHRNTNameEndFunction(D_NameEndFunction.SelectedValue);                   //function for nt name end

                //boolean values
                if (CB_ActivateRes.Checked)                                                             //activate resources when importing message
                {
                    config.SetConfigHRControlActivateResources("1");
                }
                else
                {
                    config.SetConfigHRControlActivateResources("0");
                }
                if (CB_DeactRes.Checked)                                                                //deactivate resources when importing message
                {
                    config.SetConfigHRControlDeactivateResources("1");
                }
                else
                {
                    config.SetConfigHRControlDeactivateResources("0");
                }

                if (CB_IncludeNTAc.Checked)                                                             //include ntaccount field when importing
                {
                    config.SetConfigHRControlIncludeNTAccount("1");
                }
                else
                {
                    config.SetConfigHRControlIncludeNTAccount("0");
                }

                //org unit and manager
                config.SetConfigHRControlOrganisationUnitField(D_OrgUnitFieldID.SelectedValue);      //org unit field
                config.SetConfigHRControlISManagerFieldID(D_IsManagerFieldID.SelectedValue);        //managerflag field
                config.SetConfigHRConotrolXmlLogPath(T_XMLLogPath.Text);

                
                //FI---------------
                config.SetConfigFILoggingDestName(T_EventlogFI.Text);
                
                // A blank date box leaves the previously stored date unchanged instead of clearing
                // it. A filled box in the form yyyy-MM-dd has its dashes removed and six zeros
                // appended, giving yyyyMMdd000000, the form Page_Load parses.
                if (!T_StartDateExport.Text.Equals(String.Empty))
                {
                    config.SetConfigFIStarDate(T_StartDateExport.Text.Replace("-", "") + "000000");                                                                    //start date
                }
                if (!T_EndDateExport.Text.Equals(String.Empty))
                {
                    config.SetConfigFIEndDate(T_EndDateExport.Text.Replace("-", "") + "000000");                                                                    //end date
                }
                config.SetConfigSYFIStylesheet(T_StyleInputPath.Text);                                  //input path
                config.SetConfigSYOutputPath(T_StyleOutputPath.Text);                                   //output path
                config.SetConfigFITaskSAPIDCustomField(D_TaskSAPID.SelectedValue);                      //task sap unique id
                config.SetConfigFIUnitFormat(D_Unit.SelectedValue);                                                             // Unit (D|H)
                // The configuration is persisted only once, after all setters have succeeded.
                config.writeConfigData();                                                               // Write to Config-File

                // Both messages report success because the write has already happened. The longer
                // one adds a reminder when the HR and FI resource field selections differ.
                if (this.D_SAPFieldID.SelectedValue == this.D_ResourcenSAPID.SelectedValue)
                {
                    TB_Alert.Text = "Configuration saved successfully.";
                }
                else
                {
                    TB_Alert.Text = "Configuration saved successfully. Remember, resource enterprise field values for Finance WBS and HR modules should not differ from each other.";
                }
            }
            catch (Exception f)
            {
                TB_Alert.Text = "Error occured while trying to save config: " + f.Message.Replace("'", "");
            }
        }

        /// <summary>
        /// Uses the date, unit and folder values currently on the form, even if they have not been
        /// saved. It writes a request file and does not change the configuration.
        /// </summary>
        protected void B_StartExport_Click(object sender, EventArgs e)
        {
            string destination=null;

            try
            {
                // All three fields must be non-empty. A value of only spaces still counts as
                // filled.
                if (this.T_StartDateExport.Text != String.Empty & this.T_EndDateExport.Text != String.Empty & this.T_DropFolder.Text != String.Empty)
                {
                    destination = this.T_DropFolder.Text;
                    // A trailing backslash is added so the file name joins the folder path. For
                    // example, D:\Drop becomes D:\Drop\RequestActuals.xml.
                    if (!destination.EndsWith("\\"))
                    {
                        destination += "\\";
                    }

                    //build actuals request xml
                    XmlDocument myDoc = new XmlDocument();
                    // The dates are converted the same way as on save: yyyy-MM-dd becomes
                    // yyyyMMdd000000. They are placed with the unit into a fixed request element
                    // structure.
                    myDoc.LoadXml(String.Format("<Request><GetActualsSAP><PeriodStart>{0}</PeriodStart><PeriodFinish>{1}</PeriodFinish><ActualsUnit>{2}</ActualsUnit></GetActualsSAP></Request>",
                        this.T_StartDateExport.Text.Replace("-", "")+"000000",this.T_EndDateExport.Text.Replace("-","")+"000000",this.D_Unit.SelectedValue));
                    // The file name is fixed, so each export replaces any request file of the same
                    // name already in the folder.
                    myDoc.Save(destination+"RequestActuals.xml");

                    TB_Alert.Text = "Export actuals request was sent successfully to the specified drop down folder.";
                }
                else
                {
                    TB_Alert.Text = "Required fields start/end date and dropdown folder must be specified.";
                }
            }
            catch (System.IO.IOException f)
            {
                // I/O failures during the save are caught first so they get the folder-access
                // hint. Every other error falls through to the general handler below.
                TB_Alert.Text = "IO exception occured during actuals export. Remember NETWORK SERVICE user account must have read/write access on the dropdown folder. Error message: " + f.Message.Replace("'", "");
            }
            catch (Exception g)
            {
                TB_Alert.Text = "Error occured during actuals export: " + g.Message.Replace("'", "");
            }

        }
    }
}
