/*
 * Reads an HR data XML text in one forward pass, validating it against a schema embedded in the
 * assembly, and fills three results. Resources and mappings are Hashtables keyed by SAP employee
 * ID, and the organization units form a tree below a synthetic Root unit. A start tag opens a
 * record in one of the current fields and leaf tags fill it; the matching end tag stores the
 * record and clears the field. A perno tag goes to the open resource or the open mapping depending
 * on which section was entered last. Each Parse call clears earlier results, and a result whose
 * section is absent stays null.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.IO;

using Project.LanteRia.SAP.HR.Data;

namespace Project.LanteRia.SAP.HR.Xml
{
	public class HRDataRequestParser
	{
		private const string MAPPINGS_NODENAME="resourcemapping";
		private const string MAPPING_NODENAME="mapping";
		private const string EMPID_NODENAME="perno";
		private const string ORGID_NODENAME="org_unit";
		private const string ISMANAGER_NODENAME="lead_pos";
		private const string RESOURCES_NODENAME="humanresources";
		private const string RESOURCE_NODENAME="resources";
		/// <summary>
		/// Same text as EMPID_NODENAME; only this constant is used as a case label, and
		/// isResourceTree decides where its value goes.
		/// </summary>
		private const string USERID_NODENAME="perno";
		private const string USERFIRSTNAME_NODENAME="firstname";
		private const string USERLASTNAME_NODENAME="last_name";
		private const string STDRATE_NODENAME="amount_hour";
		private const string OVTRATE_NODENAME="overtime_rate";
		private const string EMAIL_NODENAME="email";
		private const string ORGSTRUCT_NODENAME="organisationstructure";
		private const string ORGUNIT_NODENAME="organisationunit";
		private const string ORGUNITID_NODENAME="orgunit";
		private const string ORGUNITNAME_NODENAME="org_long";


		/// <summary>
		/// Filled only on closing tags; Hashtable.Add throws on a duplicate or null employee ID,
		/// which ends Parse.
		/// </summary>
		private Hashtable resources = null;
		private Hashtable mappings = null;
		private ResourceMapping currentMapping = null;
		private HumanResource currentResource = null;
		private OrganizationUnit currentUnit = null;
		/// <summary>
		/// Parse discards this initial empty unit: it resets the field to null and creates a Root
		/// unit only when an organisationunit tag appears.
		/// </summary>
		private OrganizationUnit rootUnit = new OrganizationUnit();
		/// <summary>
		/// Holds the enclosing units of currentUnit, innermost on top.
		/// </summary>
		private Stack orgUnits=null;

		public Hashtable Mappings
		{
			get { return this.mappings; }
		}
		public Hashtable Resources
		{
			get { return this.resources; }
		}
		public OrganizationUnit OrganizationStructure
		{
			get { return this.rootUnit; }
		}

		public HRDataRequestParser()
		{   }


		// Error processing

		private void schemaError(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
			// Any validation event, error or warning, aborts Parse with this exception.
			throw new FormatException("unsupported XML format.");
		}

		//Parsing
		public void Parse(string xmlText)
		{
			if(xmlText==null)
				throw new ArgumentNullException();

			// True means perno belongs to a resource; the section tags switch it.
			bool isResourceTree = true;

			XmlValidatingReader xmlParser = null;

			System.Xml.Schema.XmlSchemaCollection schemaCollection = new  System.Xml.Schema.XmlSchemaCollection(); 
			System.Xml.Schema.ValidationEventHandler xmlSchemaHandler = new System.Xml.Schema.ValidationEventHandler(this.schemaError);
			
			// The schema is an embedded resource of this assembly.
			XmlParserContext context = new XmlParserContext(null, null, "", XmlSpace.None );
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			// The name must match the embedded schema's manifest name, namespace prefix included.
			Stream schemaStream = myAssembly.GetManifestResourceStream( "Project.LanteRia.SAP.HR.ProcessHRDataSAP.xsd" );
			
			// The text is read as an element fragment with the empty context, and the schemas
			// added below validate it while it is read.
			xmlParser = new XmlValidatingReader(xmlText, XmlNodeType.Element, context);
			// No external DTDs or schemas are fetched while reading.
			xmlParser.XmlResolver = null;
			schemaCollection.Add(null, new XmlTextReader( schemaStream ));
			xmlParser.ValidationType = ValidationType.Schema;
			xmlParser.Schemas.Add(schemaCollection);

			// Results from an earlier call are dropped before reading, including the root unit.
			this.resources=null;
			this.mappings=null;
			this.currentMapping=null;
			this.currentResource=null;
			this.currentUnit=null;
			this.orgUnits=null;
			this.rootUnit=null;

			xmlParser.MoveToContent();
			while(xmlParser.Read())
			{
				switch(xmlParser.NodeType)
				{
					case XmlNodeType.Element:
						// Tag names are compared in lowercase, so "Perno" and "PERNO" match the
						// same case.
						switch(xmlParser.Name.ToLower())
						{
							case MAPPINGS_NODENAME:
								
								if(this.mappings==null)
									this.mappings = new Hashtable();
								isResourceTree=false;
								break;
							case MAPPING_NODENAME:
								// Mappings cannot nest: opening a second mapping before the first
								// is closed throws.
								if(this.currentMapping!=null)
									throw new FormatException("<mapping> node not closed...");
								if(this.mappings==null)
									throw new FormatException("<"+MAPPING_NODENAME+"> must be inside of a <"+MAPPINGS_NODENAME+"> tag");
								this.currentMapping = new ResourceMapping();
								break;
							case ORGID_NODENAME:
								if(this.currentMapping==null)
									throw new FormatException("<"+ORGID_NODENAME+"> must be inside of a <"+MAPPING_NODENAME+">"+" node");
								// ReadString leaves the reader on this element's end tag, which
								// the next Read passes; these leaf tags have no end-tag case.
								this.currentMapping.orgUnitID= xmlParser.ReadString();
								break;
							case ISMANAGER_NODENAME:
								if(this.currentMapping==null)
									throw new FormatException("<"+ISMANAGER_NODENAME+"> must be inside of a <"+MAPPING_NODENAME+">"+" node");
								string manager = xmlParser.ReadString();
								// Any non-empty text marks a manager, e.g. "X" gives true and an
								// empty element gives false.
								if(manager!=null && manager.Length>0)
									this.currentMapping.isManager = true; 
								else
									this.currentMapping.isManager = false;
								break;
							case RESOURCES_NODENAME:
								if(this.resources==null)
									this.resources = new Hashtable();
								isResourceTree = true;
								break;
							case RESOURCE_NODENAME:
								// Like mappings, resources cannot nest.
								if(this.currentResource!=null)
									throw new FormatException("<"+RESOURCE_NODENAME+"> node not closed...");
								if(this.resources==null)
									throw new FormatException("<"+RESOURCE_NODENAME+"> must be inside of a <"+RESOURCES_NODENAME+"> tag");
								this.currentResource = new HumanResource();
								break;
							case USERID_NODENAME:
								// A perno before any section tag takes the resource branch, since
								// the flag starts true.
								if(isResourceTree)
								{
									if(this.currentResource==null)
										throw new FormatException("<"+USERID_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
									this.currentResource.SAPEmployeeID= xmlParser.ReadString();
								}
								else
								{
									if(this.currentMapping==null)
										throw new FormatException("<"+USERID_NODENAME+"> must be inside of a <"+MAPPING_NODENAME+">"+" node");
									
									this.currentMapping.sapEmployeeID=xmlParser.ReadString();
								}
								break;
							case USERFIRSTNAME_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+USERFIRSTNAME_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
								string firstname=xmlParser.ReadString();
								
								// tabs and blanks around the name are removed
								firstname = firstname.Trim();
								this.currentResource.EmployeeFirstname= firstname;
								break;
							case USERLASTNAME_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+USERLASTNAME_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
								string lastname=xmlParser.ReadString();
								
								// tabs and blanks around the name are removed
								lastname = lastname.Trim();
								this.currentResource.EmployeeLastname= lastname;
								break;
							case STDRATE_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+STDRATE_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
								
								// Trimmed here, then the StandardRate setter swaps the point, e.g.
								// " 12.50 " is stored as "12,50" under a comma culture.
								string standardrate = xmlParser.ReadString();
								if( standardrate != null)
									standardrate = standardrate.Trim();
								this.currentResource.StandardRate= standardrate;
								break;
							case OVTRATE_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+OVTRATE_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
								string overtimeRate = xmlParser.ReadString();
								if( overtimeRate != null)
									overtimeRate = overtimeRate.Trim();
								this.currentResource.OvertimeRate= overtimeRate;
								break;
							case EMAIL_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+EMAIL_NODENAME+"> must be inside of a <"+RESOURCE_NODENAME+">"+" node");
								// Unlike names and rates, the address is stored untrimmed.
								this.currentResource.email=xmlParser.ReadString();
								break;
							
							// organisationstructure
							case ORGSTRUCT_NODENAME:
								if(this.orgUnits==null)
									this.orgUnits = new Stack();
								// Inside the organization section a perno also takes the mapping
								// branch.
								isResourceTree = false;
								break;
							case ORGUNIT_NODENAME:
								if(this.orgUnits==null)
									throw new FormatException("<"+ORGUNIT_NODENAME+"> must be inside of a <"+ORGSTRUCT_NODENAME+"> tag");
								// The synthetic Root is made on the first unit only, so
								// OrganizationStructure stays null when no units appear.
								if(this.rootUnit==null)
								{
									this.rootUnit = new OrganizationUnit();
									this.rootUnit.orgUnitID="Root"; this.rootUnit.orgUnitText="Root";
								}
								// Opening a nested unit saves its parent, e.g. with A containing
								// B, A is pushed at B's tag and B becomes current.
								if(this.currentUnit!=null) 
									this.orgUnits.Push(this.currentUnit);
								this.currentUnit = new OrganizationUnit();
								break;
							case ORGUNITID_NODENAME:
								this.currentUnit.orgUnitID=xmlParser.ReadString();
								break;
							case ORGUNITNAME_NODENAME:
								this.currentUnit.orgUnitText=xmlParser.ReadString();
								break;
							default: break;
						}
						break;
					case XmlNodeType.EndElement:

						
						switch(xmlParser.Name.ToLower())
						{
							case MAPPING_NODENAME:
								if(this.currentMapping==null)
									throw new FormatException("<"+MAPPING_NODENAME+"> node not opened...");
								if(this.mappings==null)
									throw new FormatException("<"+MAPPING_NODENAME+"> nodes must be inside of <"+MAPPINGS_NODENAME+"> node");
								// Mappings are stored only when closed, keyed by the employee ID
								// read inside them.
								this.mappings.Add(this.currentMapping.sapEmployeeID, this.currentMapping);
								this.currentMapping =null;
								
								break;
							case RESOURCE_NODENAME:
								if(this.currentResource==null)
									throw new FormatException("<"+RESOURCE_NODENAME+"> node not opened...");
								if(this.resources==null)
									throw new FormatException("<"+RESOURCE_NODENAME+"> nodes must be inside of <"+RESOURCES_NODENAME+"> node");
								
								
								// Keyed by the employee ID set from perno; a resource closed
								// without one has a null key, which Hashtable.Add rejects.
								this.resources.Add( currentResource.SAPEmployeeID, currentResource);					
								this.currentResource=null;
								break;
							case ORGUNIT_NODENAME:
								if(this.currentUnit==null)
									throw new FormatException("<"+ORGUNIT_NODENAME+"> node not opened...");
								if(this.orgUnits==null)
									throw new FormatException("<"+ORGUNIT_NODENAME+"> nodes must be inside of <"+RESOURCES_NODENAME+"> node");
								// Closing a unit attaches it to its parent. With A containing B,
								// B's end tag pops A, adds B to A and makes A current; A's end tag
								// finds the stack empty, adds A under Root and clears currentUnit.
								if(this.orgUnits.Count>0)
								{
									OrganizationUnit parent = (OrganizationUnit)this.orgUnits.Pop();
									parent.AddChild(this.currentUnit);
									this.currentUnit=parent;
								}
								else
								{
									this.rootUnit.AddChild(this.currentUnit);
									this.currentUnit=null;
								}
								break;
							default: break;
						}
						break;
				}
			}
		}
	}
}
