using System;
using CYNORIA;
using Microsoft.Xna.Framework;
using Xunit;

public class RulesTests
{
    public RulesTests()
    {
        new FWSystemVariables(new Game()).SetVar("{screenWidth}", 800);
    }

    [Fact]
    public void AlgebraKeepsPrecedenceBracketsSignsAndVariables()
    {
        Assert.Equal(7, FWHelper.AlgebraValue("1 + 2 * 3"));
        Assert.Equal(9, FWHelper.AlgebraValue("(1+2)*3"));
        Assert.Equal(2.75, FWHelper.AlgebraValue("(1*2) + (3/4)"));
        Assert.Equal(-6, FWHelper.AlgebraValue("2*-3"));
        Assert.Equal(200, FWHelper.AlgebraValue("{screenWidth}*0.5/2"));
        Assert.Equal(6, FWHelper.AlgebraValue("RND(5,5)+1"));
    }

    [Fact]
    public void VarTypeTellsConstantsSumsVariablesAndStrings()
    {
        Assert.Equal(6f, new FWVarType("10-4").GetFloat);
        Assert.Equal(800, new FWVarType("{screenWidth}").GetInt);
        Assert.Equal(3, new FWVarType("2.5").GetInt);
        FWVarType word = new FWVarType("apple");
        Assert.False(word.IsNumber);
        Assert.Equal("apple", word.m_String);
    }

    [Fact]
    public void RandomStaysBetweenItsBoundsEvenWhenGivenBackwards()
    {
        FWVarType rnd = new FWVarType("RND(8,2)");
        for (int i = 0; i < 50; i++)
        {
            rnd.ReCalculate();
            Assert.InRange(rnd.GetFloat, 2f, 8f);
        }
    }
}
