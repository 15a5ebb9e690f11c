/*
 * Holds a curriculum's pack, subject, level, topic and skill ids, and converts it to and from the
 * bracketed text that ToString produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Curriculum
{
    public Curriculum()
    {
        this.PackId = 0;
        this.SubjectId = string.Empty;
        this.LevelId = string.Empty;
        this.TopicId = 0;
        // Defaults are zero ids, empty strings and no skills.
        this.SkillIds = new int[0];
    }

    public Curriculum(int packId, string subjectId, string levelId, int topicId, params int[] skillIds)
    {
        this.PackId = packId;
        this.SubjectId = subjectId;
        this.LevelId = levelId;
        this.TopicId = topicId;
        // A null skill array becomes empty, and ToList copies it, so later changes to the caller's
        // array are not seen.
        this.SkillIds = (skillIds ?? new int[0]).ToList();
    }

    public int PackId { get; protected set; }

    public string SubjectId { get; protected set; }

    public string LevelId { get; protected set; }

    public int TopicId { get; protected set; }

    public IEnumerable<int> SkillIds { get; protected set; }

    public static Curriculum Parse(string representation)
    {
        string[] values = null;
        try
        {
            // Splitting on the label text of ToString's format leaves the pieces between labels.
            // Example: "[Curriculum: PackId=2, SubjectId=math, LevelId=L1, TopicId=4, SkillIds=(7,
            // 9)]" gives "", "2", "math", "L1", "4", "7, 9", "", and the leading empty piece is
            // dropped next.
            values = representation
                .Split(new[] {
                    "[Curriculum: PackId=",
                    ", SubjectId=",
                    ", LevelId=",
                    ", TopicId=",
                    ", SkillIds=(",
                    ")]"});
            values = values.Subarray(1, 5);
            // Empty parentheses give no skills; otherwise "7, 9" parses to 7 and 9.
            return new Curriculum(
                int.Parse(values[0]),
                values[1],
                values[2],
                int.Parse(values[3]),
                string.IsNullOrEmpty(values[4]) ? new int[0] : values[4].Split(new[] { ", " }).Select<string, int>(int.Parse).ToArray());
        }
        catch (Exception e)
        {
            // Any failure, such as a non-numeric id or too few pieces, is logged and rethrown as
            // ArgumentException with the original exception as its inner exception.
            Debug.LogError(values.ToEnumeratedString(representation, 1));
            throw new ArgumentException("String cannot be parsed into a Curriculum.", "representation", e);
        }
    }

    public override string ToString()
    {
        // Skill ids are joined with the same ", " that Parse splits on, so Parse can read this
        // output back.
        return string.Format("[Curriculum: PackId={0}, SubjectId={1}, LevelId={2}, TopicId={3}, SkillIds=({4})]", this.PackId, this.SubjectId, this.LevelId, this.TopicId, this.SkillIds.JoinWith(", "));
    }
}
