/*
 * Holds one question image with answer images and their parallel ids, plus the id of the correct
 * answer. Because correctAnswerID is an id, not a position, shuffling does not invalidate it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct MultipleChoiceQuestion
{
    public int questionID;
    public Texture2D question;
    public int[] answerIDs;
    public Texture2D[] answers;
    public int correctAnswerID;
    

    public MultipleChoiceQuestion(int questionID, Texture2D question, int correctID, int[] answerIDs, Texture2D[] answers)
    {
        this.questionID = questionID;
        this.question = question;
        this.answerIDs = answerIDs;
        this.answers = answers;
        this.correctAnswerID = correctID;
    }

    public void RandomizeAnswerOrder()
    {
        System.Random rnd = new System.Random();
        List<int> ids = new List<int>(answerIDs);
        List<Texture2D> texs = new List<Texture2D>(answers);
        // Each pick removes the same index from both lists, so ids stay paired with their
        // textures. Both arrays must be the same length. The arrays are changed in place, so
        // copies of the struct see the new order too.
        for (int i = 0; i < answers.Length; i++)
        {
            int idx = rnd.Next(ids.Count);
            answerIDs[i] = ids[idx];
            ids.RemoveAt(idx);
            answers[i] = texs[idx];
            texs.RemoveAt(idx);
        }
    }

    public override string ToString()
    {
        return String.Format("Question #{0} (choice {1} is correct)", questionID, correctAnswerID);
    }
}
