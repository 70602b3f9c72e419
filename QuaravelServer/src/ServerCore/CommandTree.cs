/*
 * Builds and runs a command dispatcher. The constructor creates one handler per Command subclass
 * by reflection, then links each protocol command definition to its handler in a binary search
 * tree ordered by name. Dispatch splits an incoming line, lowercases the first token and finds its
 * node. It then turns the remaining tokens into typed arguments through ParseArguments, checks
 * login and permissions, and calls the handler. Bad arguments, a missing login and missing
 * permissions are each answered with a message to the sender.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Quaravel.Server.Library;
using Quaravel.Server.Library.Commands;
using Quaravel.Database;

namespace ServerCore
{
  public sealed class CommandTree
  {
    // Data members //
    private CommandNode m_node;

    /// <summary>
    /// Every class in this assembly whose direct base type is named "Command" is created once and
    /// keyed by the name its __n5feceb66ffc86f38d952786c() returns. A duplicate name throws, and so does a protocol command that has no
    /// handler.
    /// </summary>
    public CommandTree(ProtocolDef m_tree, SvServer m_server)
    {
      Dictionary<string, Command> m_cmds = new Dictionary<string, Command>();

      Type[] m_types = Assembly.GetExecutingAssembly().GetTypes();

      foreach (Type m_type in m_types)
      {
        try
        {
          // The base type is matched by simple name only, and only direct subclasses qualify. Each
          // handler needs a parameterless constructor, or Activator throws and construction fails.
          if (m_type.IsClass && m_type.BaseType.Name == "Command")
          {
            Command m_cmd = (Command)Activator.CreateInstance(m_type);
            m_cmd.Server = m_server;
            m_cmds.Add(m_cmd.__n5feceb66ffc86f38d952786c(), m_cmd);
          }
        }
        catch (Exception m_e)
        {
          throw new Exception("Error when adding type '" + m_type.Name + "' to parser: " + m_e.Message);
        }
      }

      // Handlers without a matching definition are created but never enter the tree.
      foreach (ProtocolDef.CommandDef m_ct in m_tree.Commands)
      {
        if (!m_cmds.ContainsKey(m_ct.Name))
        {
          throw new Exception("CommandTree : Could not find class '" + m_ct.Name + "' in Parser!");
        }
        
        Command m_command = ((Command)m_cmds[m_ct.Name]);
        AddNode(m_ct, m_command);
      }
    }

    /// <summary>
    /// A null handler is ignored, and the first node becomes the root. The tree is never
    /// rebalanced, so names added in sorted order form a single chain and lookups become linear.
    /// </summary>
    public void AddNode(ProtocolDef.CommandDef m_ct, Command m_command)
    {
      if (m_command == null)
        return;
      
      CommandNode m_node_ = new CommandNode();
      m_node_.Definition = m_ct;
      m_node_.Handler = m_command;

      if (m_node != null)
      {
        _Nested_AddNode(m_node, m_node_);
      }
      else
      {
        m_node = m_node_;
      }
    }
    
    private void _Nested_AddNode( CommandNode m_node, CommandNode m_node_ )
    {
      // Larger names go right, and equal or smaller names go left. A repeated name therefore sits
      // below the first one, and _Nested_FindCommand, which tests equality before descending,
      // returns the first.
      if (m_node_.Definition.Name.CompareTo(m_node.Definition.Name) > 0)
      {
        if (m_node.Right == null)
        {
          m_node.Right = m_node_;
        }
        else
        {
          _Nested_AddNode(m_node.Right, m_node_);
        }
      }
      else
      {
        if (m_node.Left == null)
        {
          m_node.Left = m_node_;
        }
        else
        {
          _Nested_AddNode(m_node.Left, m_node_);
        }
      }
    }

    public ConnectionLog ParseArguments(ClientConnection2 m_sender, List<string> command, ProtocolDef.CommandDef m_token)
    {
      ConnectionLog m_arguments = new ConnectionLog();

      // Token 0 is the command name, so the arguments number Count - 1. With RequiredCount 2, a
      // line with one token after the name gets INVALID_USAGE_1 with 2 and 1.
      Int32 m_tokenCount = m_token.RequiredCount;
      Int32 m_commandCount = command.Count - 1;

      if (m_tokenCount > m_commandCount)
      {
        if (m_commandCount < m_tokenCount)
        {
          m_sender.SendNow(CommandBuilder.INVALID_USAGE_1(m_token.Name, m_tokenCount, m_commandCount));
        }
        return null;
      }

      Int32 m_argumentsPos = 1;


      foreach (ProtocolDef.ParamDef m_nt in m_token.Params)
      {
        ProtocolDef.ParamDef m_tempToken = m_nt;

        // Initial 
        ConnectionLog.LogEntry m_argument = new ConnectionLog.LogEntry();

        // Retrieve from command buffer
        String m_buf = "";
        
        // Parameters past the supplied tokens take their DefaultValue, and tokens beyond the
        // parameter list are ignored.
        if (m_argumentsPos <= m_commandCount)
        {
          m_buf = command[m_argumentsPos++];
        }
        else
        {
          m_buf = m_nt.DefaultValue;
        }

        // Switch for parsing
        switch (m_tempToken.Type)
        {
          // Argument "TEXT"
          case ProtocolDef.ParamType.String:
            m_argument.Text = Quaravel.API.Tools.urldecode(m_buf);
            
            // A negative MinLength or MaxLength disables that bound; the same holds for MinValue
            // and MaxValue below.
            if (m_tempToken.MinLength >= 0 && m_argument.Text.Length < m_tempToken.MinLength)
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            
            if (m_tempToken.MaxLength >= 0 && m_argument.Text.Length > m_tempToken.MaxLength)
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            break;

          // Argument "NUMBER"
          case ProtocolDef.ParamType.Int:
            
            m_argument.Number = 0;

            if (!Int32.TryParse(m_buf, out m_argument.Number))
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            else
            {
              // With MinValue 1 and MaxValue 10, "0" and "11" fail while "10" passes.
              if (m_tempToken.MinValue >= 0 && m_argument.Number < m_tempToken.MinValue)
              {
                m_sender.SendNow(CommandBuilder.PARSE_ERROR());
                return null;
              }
              
              if (m_tempToken.MaxValue >= 0 && m_argument.Number > m_tempToken.MaxValue)
              {
                m_sender.SendNow(CommandBuilder.PARSE_ERROR());
                return null;
              }
            }

            break;

          // Argument "BOOL"
          case ProtocolDef.ParamType.Bool:
            Int32 m_cmp = 0;

            if (!Int32.TryParse(m_buf, out m_cmp))
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }

            // Any non-zero integer is true and 0 is false; text such as "true" fails TryParse and
            // becomes a parse error.
            m_argument.Flag = (m_cmp != 0);
            break;

          // Argument "TIMEREGEX"
          case ProtocolDef.ParamType.DateTime:
            m_buf = Quaravel.API.Tools.urldecode(m_buf);

            // The decoded value must be exactly 14 characters long before DbTools.stringToDate is
            // tried.
            if (m_buf.Length != 14)
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            
            try
            {
              m_argument.Timestamp = DbTools.stringToDate(m_buf);
            }
            catch
            {
              SvServer.LogException(null);
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            break;
          
          case ProtocolDef.ParamType.Password:
            
            m_argument.Text = Quaravel.API.Tools.urldecode(m_buf);
            
            // Only an empty value or one of exactly 32 characters is accepted.
            if (m_argument.Text.Length != 0 && m_argument.Text.Length != 32)
            {
              m_sender.SendNow(CommandBuilder.PARSE_ERROR());
              return null;
            }
            break;
        }
        
        // A parameter type not handled above still adds an entry, left at its defaults, so
        // positions stay aligned with Params.
        m_arguments.Add(m_argument);
      }
      
      return m_arguments;
    }

    /// <summary>
    /// Returns false for an empty line, an unknown command or arguments that fail to parse, in
    /// which case the sender has already been told. Returns true once the handler runs or the
    /// command is refused for login or permissions.
    /// </summary>
    public bool Dispatch(ClientConnection2 m_sender, ClientServer m_AccessData, String m_stringCommand)
    {
      List<string> commands = CommandLineParser.Split(m_stringCommand);
      if (commands.Count < 1)
      {
        return false;
      }

      // Lookup compares with ==, so only definitions with lowercase names can match.
      string m_command = commands[0].ToLower();

      CommandNode m_cNode = _Nested_FindCommand(m_command, m_node);

      if (m_cNode == null)
        return false;

      ConnectionLog m_arguments = ParseArguments(m_sender, commands, m_cNode.Definition);

      if (m_arguments == null)
        return false;

      // Login is checked after argument parsing, so malformed arguments from a client without user
      // data get a parse error rather than U().
      if (m_cNode.Definition.RequiresLogin && !m_sender.HasUserData())
      {
        m_sender.SendNow(CommandBuilder.U());
        return true;
      }
      
      if (m_cNode.Definition.Permissions.Length > 0)
      {
        if (!m_sender.GetChannelAccess().GetValue(m_cNode.Definition.Permissions))
        {
          m_sender.SendNow(CommandBuilder.NOTIFY_AUTH_FAIL());
          return true;
        }
      }

      m_cNode.Handler.__n5feceb66ffc86f38d952786c(m_arguments, m_sender, m_AccessData);
      return true;
    }

    /// <summary>
    /// Must compare the same way as _Nested_AddNode, or a lookup descends into the wrong subtree
    /// and misses an existing name.
    /// </summary>
    private CommandNode _Nested_FindCommand(string m_buf, CommandNode m_node)
    {
      if (m_node == null)
        return null;

      if (m_node.Definition.Name == m_buf)
        return m_node;

      if (m_buf.CompareTo(m_node.Definition.Name) > 0)
        return _Nested_FindCommand(m_buf, m_node.Right);
      else
        return _Nested_FindCommand(m_buf, m_node.Left);
    }

    public class CommandNode
    {
      /**
       * Command definition.
       */
      public ProtocolDef.CommandDef Definition;

      /**
       * Command.
       */
      public Command Handler;

      /**
       * Left subtree.
       */
      public CommandNode Left;

      /**
       * Right subtree.
       */
      public CommandNode Right;
    }

    public delegate void CommandCallback(ConnectionLog p);
  }
}
