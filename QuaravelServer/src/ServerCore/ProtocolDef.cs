/*
 * Parses an XML protocol description into a list of command definitions, reading it once in the
 * constructor with a forward-only reader. Load scans for command elements, reads their name,
 * permissions and login attributes, then hands the same reader to LoadParams. LoadParams consumes
 * param children until the command's end tag. Any parse error is logged and rethrown with a
 * message prefix, so a bad document makes construction fail.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quaravel.Server.Library;

namespace ServerCore
{
	public sealed class ProtocolDef
	{
		/// <summary>
		/// Shared by Load and LoadParams; its position is the only state passed between them.
		/// </summary>
		private XmlReader reader;
		public List<CommandDef> Commands;
		private string xml;
		public ProtocolDef(string xml)
		{
			this.xml = xml;
			this.Load();
		}

		private int ParseInt(string text)
		{
			int value = -1;
			int.TryParse(text, out value);
			return value;
		}

		private void Load()
		{
			try
			{
				this.Commands = new List<CommandDef>();
				XmlTextReader textReader = new XmlTextReader(this.xml, XmlNodeType.Document, null);
				// With no resolver, the reader does not fetch external resources while parsing.
				textReader.XmlResolver = null;
				this.reader = textReader;
				while (this.reader.Read())
				{
					XmlNodeType nodeType = this.reader.NodeType;
					if (nodeType == XmlNodeType.Element && this.reader.Name.ToLower() == "command")
					{
						// IsEmptyElement has to be read before MoveToNextAttribute moves onto
						// attribute nodes, where it no longer describes the element.
						bool isEmpty = this.reader.IsEmptyElement;
						CommandDef command = new CommandDef();
						while (this.reader.MoveToNextAttribute())
						{
							if (this.reader.Name.ToLower().CompareTo("name") == 0)
							{
								command.Name = this.reader.Value.ToLower().Trim();
							}
							else if (this.reader.Name.ToLower().CompareTo("permissions") == 0)
							{
								command.Permissions = this.reader.Value.ToLower().Trim();
							}
							else if (this.reader.Name.ToLower().CompareTo("login") == 0)
							{
								// A missing attribute leaves RequiresLogin false. Any value other
								// than false after trimming and lowercasing, such as no, sets it
								// true.
								command.RequiresLogin = (this.reader.Value.ToLower().Trim() != "false");
							}
						}
						// Name defaults to empty, so a command without a name attribute fails
						// here.
						if (command.Name.Length == 0)
						{
							throw new Exception("Command has no name");
						}
						// A self-closing command has no children and no end tag, so calling
						// LoadParams would consume the following commands.
						if (!isEmpty)
						{
							this.LoadParams(command);
						}
						this.Commands.Add(command);
					}
				}
				this.reader.Close();
			}
			catch (Exception exception)
			{
				SvServer.LogException(exception);
				throw new Exception("ProtocolDef::loadProtocol() : " + exception.Message);
			}
		}

		private void LoadParams(CommandDef command)
		{
			try
			{
				while (this.reader.Read())
				{
					switch (this.reader.NodeType)
					{
					case XmlNodeType.Element:
						// Elements other than param are ignored, and so are attributes that are
						// not listed below.
						if (this.reader.Name.ToLower() == "param")
						{
							ParamDef param = new ParamDef();
							bool hasDefault = false;
							while (this.reader.MoveToNextAttribute())
							{
								if (this.reader.Name.ToLower().CompareTo("name") == 0)
								{
									param.Name = this.reader.Value.ToLower().Trim();
								}
								else if (this.reader.Name.ToLower().CompareTo("type") == 0)
								{
									if (this.reader.Value.ToLower().CompareTo("int") == 0)
									{
										param.Type = ParamType.Int;
									}
									else if (this.reader.Value.ToLower().CompareTo("string") == 0)
									{
										param.Type = ParamType.String;
									}
									else if (this.reader.Value.ToLower().CompareTo("bool") == 0)
									{
										param.Type = ParamType.Bool;
									}
									else if (this.reader.Value.ToLower().CompareTo("datetime") == 0)
									{
										param.Type = ParamType.DateTime;
									}
									else
									{
										// An unknown type name such as float aborts the whole
										// load.
										if (this.reader.Value.ToLower().CompareTo("password") != 0)
										{
											throw new Exception("Invalid datatype: " + this.reader.Value);
										}
										param.Type = ParamType.Password;
									}
								}
								else if (this.reader.Name.ToLower().CompareTo("minvalue") == 0)
								{
									param.MinValue = this.ParseInt(this.reader.Value);
								}
								else if (this.reader.Name.ToLower().CompareTo("maxvalue") == 0)
								{
									param.MaxValue = this.ParseInt(this.reader.Value);
								}
								else if (this.reader.Name.ToLower().CompareTo("minlen") == 0)
								{
									param.MinLength = this.ParseInt(this.reader.Value);
								}
								else if (this.reader.Name.ToLower().CompareTo("maxlen") == 0)
								{
									param.MaxLength = this.ParseInt(this.reader.Value);
								}
								else if (this.reader.Name.ToLower().CompareTo("default") == 0)
								{
									param.DefaultValue = this.reader.Value;
									hasDefault = true;
								}
							}
							command.Params.Add(param);
							// RequiredCount counts params without a default attribute: three
							// params with one default give 2.
							if (!hasDefault)
							{
								command.RequiredCount++;
							}
						}
						continue;
					case XmlNodeType.EndElement:
						// Returns at the first end tag that is not a param, normally the command's
						// own end tag; self-closing params produce no end tag.
						if (this.reader.Name.ToLower() != "param")
						{
							return;
						}
						continue;
					}
					continue;
				}
			}
			catch (Exception exception)
			{
				SvServer.LogException(exception);
				throw new Exception("While loading command '"+command.Name +"' : "+exception.Message);
			}
		}

		public enum ParamType
		{
			String,
			Int,
			Bool,
			DateTime,
			Password
		}

		public class CommandDef
		{
			public bool RequiresLogin;
			public int RequiredCount;
			public string Name = "";
			public string Permissions = "";
			public List<ParamDef> Params = new List<ParamDef>();
			public override string ToString()
			{
				return this.Name;
			}
		}

		public class ParamDef
		{
			public string Name;
			public ParamType Type;
			/// <summary>
			/// These limits stay -1 when the attribute is absent.
			/// </summary>
			public int MinLength = -1;
			public int MaxLength = -1;
			public int MinValue = -1;
			public int MaxValue = -1;
			public string DefaultValue = "";
			public override string ToString()
			{
				return this.Name;
			}
		}
	}
}
