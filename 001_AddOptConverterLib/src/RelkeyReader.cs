/*
 * Parses a relkey text stream line by line as ISO-8859-1 into a Relkey. Header lines set the
 * title, owner and type, and a line starting with '&' sets the subgroup id given to groups created
 * after it. Other lines are tokenized by ExtractLine: a change of first token starts a new group,
 * and a repeated first token adds an item to the current group. After reading, SetParentRelations
 * links subgroups to the items that reference them, starting from each main group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AddOptConverterLib
{
    public static class RelkeyReader
    {
        public static Relkey ReadRelkey(Stream stream)
        {
            var relkey = new Relkey();
            relkey.Info = new RelkeyInfo();

            var reader = new StreamReader(stream, Encoding.GetEncoding("iso-8859-1"));

            string tempGroupName = "";
            string subGroupId = "";
            RelkeyGroup relkeyGroup = new RelkeyGroup();

            try
            {
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    // Blank lines, '#' lines and lines starting with "end" carry no data; a line
                    // with any of these prefixes is skipped whatever follows.
                    if (line.Length == 0)
                        continue;
                    if (line.StartsWith("#"))
                        continue;
                    if (line.StartsWith("end"))
                        continue;

                    if (line.StartsWith("title"))
                    {
                        // The keyword length (5 for title and owner, 4 for type) is cut off and
                        // the rest trimmed, so "title Robot X" gives "Robot X".
                        relkey.Info.Title = line.Substring(5).Trim();
                        continue;
                    }
                    if (line.StartsWith("owner"))
                    {
                        relkey.Info.Owner = line.Substring(5).Trim();
                        continue;
                    }
                    if (line.StartsWith("type"))
                    {
                        relkey.Info.Type = line.Substring(4).Trim();
                        continue;
                    }
                    if (line.StartsWith("&"))
                    {
                        // Only the first token after the '&' is kept. It stays in effect until the
                        // next '&' line and is never reset, so all later groups inherit it.
                        subGroupId = ExtractLine(line.TrimStart('&'))[0];
                        continue;
                    }


                    string[] split = ExtractLine(line);
                    // tempGroupName starts empty, so the first data line opens a group, and
                    // consecutive lines with the same first token belong to that group.
                    if (split[0] != tempGroupName)
                    {
                        // A line with fewer than five tokens is a group header. For example, GRP
                        // "Name" Category Motion gives display name Name and category "motion.". A
                        // line with five or more tokens that changes the group name opens a group
                        // with a placeholder name and also becomes its first item.
                        if (split.Length < 5)
                        {
                            relkeyGroup = new RelkeyGroup()
                            {
                                DisplayName = split[1],
                                Category = ExtractCategory(split),
                                SubGroupId = subGroupId,
                                GroupName = split[0]
                            };
                            relkey.AddGroup(relkeyGroup);
                            tempGroupName = split[0];
                        }
                        else
                        {
                            relkeyGroup = new RelkeyGroup()
                            {
                                DisplayName = "[Error parsing group name]",
                                Category = "",
                                SubGroupId = subGroupId,
                                GroupName = split[0]
                            };
                            relkey.AddGroup(relkeyGroup);
                            tempGroupName = split[0];
                            var item = new RelkeyGroupItem(split[2], relkeyGroup)
                            {
                                DatFilename = split[3]
                            };
                            if (split.Length >= 5)
                            {
                                // Drops the token's first character to get the subgroup reference,
                                // so "?SUB1" gives "SUB1". When what remains starts with '/', the
                                // item has no subgroup.
                                item.SubGroupRefenceId = (split[4].Substring(1)[0] != '/') ? split[4].Substring(1) : string.Empty;
                            }
                            item.Constraints = new RelkeyGroupItemConstraints(split[1]);

                            relkeyGroup.AddItem(item);
                        }
                    }
                    else
                    {
                        // Item lines use token two as the constraint string, token three as the
                        // display name, token four as the dat filename and an optional token five
                        // as the subgroup reference.
                        var item = new RelkeyGroupItem(split[2], relkeyGroup)
                        {
                            DatFilename = split[3]
                        };
                        if (split.Length >= 5)
                        {
                            item.SubGroupRefenceId = (split[4].Substring(1)[0] != '/') ? split[4].Substring(1) : string.Empty;
                        }
                        item.Constraints = new RelkeyGroupItemConstraints(split[1]);

                        relkeyGroup.AddItem(item);
                    }
                }
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Cannot read relkey file. It may be encrypted.");
            }

            // Linking starts only from main groups, so a subgroup not reachable from them keeps no
            // parents.
            foreach (var group in relkey.Groups.Where(g => g.IsMainGroup))
            {
                SetParentRelations(relkey, group, null);              
            }
            
            return relkey;            
        }

        /// <summary>
        /// Records relkeyGroupItem as a parent of relkeyGroup; for main groups this is null, which
        /// AddParent ignores. It then recurses into each item's subgroup with that item as the
        /// parent, so a subgroup referenced by several items gets each of them as a parent.
        /// </summary>
        private static void SetParentRelations(Relkey relkey, RelkeyGroup relkeyGroup, RelkeyGroupItem relkeyGroupItem)
        {
            relkeyGroup.AddParent(relkeyGroupItem);

            foreach (var item in relkeyGroup.Items)
            {
                if (item.HasSubGroup)
                {
                    SetParentRelations(relkey, FindSubGroup(relkey, item.SubGroupRefenceId), item);

                }              
            }
        }

        private static RelkeyGroup FindSubGroup(Relkey relkey, string groupReferenceId)
        {
            return relkey.Groups.FirstOrDefault(group => group.SubGroupId == groupReferenceId);
        }

        /// <summary>
        /// Only a line whose third token is "Category" yields a category. Its fourth token is
        /// lowercased and given a trailing dot, so "Motion" becomes "motion.".
        /// </summary>
        private static string ExtractCategory(string[] line)
        {
            if ((line.Length >= 4) && (line[2] == "Category"))
            {
                return line[3].ToLower() + ".";
            }
            return "";
        }

        /// <summary>
        /// Splits on spaces, tabs, '=' and newlines outside quotes, collapsing runs of separators,
        /// and keeps quoted text as one token with its quotes removed. Example: key = "a b" c gives
        /// key, a b and c.
        /// </summary>
        public static string[] ExtractLine(string line)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool isString = false;

            foreach (char ch in line)
            {
                if (ch == ' ' || ch == '\t' || ch == '=' || ch == '\n')
                {

                    if (!isString)
                    {
                        if (sb.Length == 0)
                            continue;

                        list.Add(sb.ToString());
                        sb.Clear();
                        continue;
                    }
                }
                sb.Append(ch);

                if (ch == '"')
                {
                    if (isString)
                    {
                        list.Add(sb.ToString().TrimStart('"').TrimEnd('"'));
                        sb.Clear();
                        isString = false;
                    }
                    else
                    {
                        isString = true;
                    }
                }
            }
            // The last token has no separator after it, so it is flushed here; an unclosed quote
            // leaves its opening '"' in this token.
            if (sb.Length != 0)
            {
                list.Add(sb.ToString());
            }
            return list.ToArray();
        }
    }

}
