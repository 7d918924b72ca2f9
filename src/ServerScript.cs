/*
 * Entity for the script table: a named script plus the test runs that used it, linked back through
 * ServerTestRun.ScriptId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IDEA.CommonModels.Interfaces;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.DB
{
    [Table("script")]
    public class ServerScript : IKeyData, INameData
    {
        public int Id { get; set; }

        [Required]
        [StringLength(300)]
        public string Name { get; set; }

        public virtual ICollection<ServerTestRun> TestRuns { get; set; }

        /// <summary>
        /// Starts with an empty set, so TestRuns is not null after construction.
        /// </summary>
        public ServerScript()
        {
            this.TestRuns = new HashSet<ServerTestRun>();
        }

        /// <summary>
        /// Id is -1 when no index is passed; the name is stored untrimmed.
        /// </summary>
        public ServerScript(string name, int index = -1) : this()
        {
            this.Id = index;
            this.Name = name;
        }

        /// <summary>
        /// Compares with surrounding whitespace ignored but case kept, so " Main " equals "Main"
        /// but not "main"; a blank argument throws, and a null Name throws on Trim.
        /// </summary>
        public bool Equals(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("'" + nameof(name) + "' cannot be null or whitespace.", nameof(name));
            }

            return string.Equals(name.Trim(), this.Name.Trim());
        }
    }

}
