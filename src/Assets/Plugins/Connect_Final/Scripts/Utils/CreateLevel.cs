/*
 * Generate builds a square Level by trial and error. Each attempt seeds a BoardCreationHelper with
 * the next seed and places random lines of at least three points until about a fifth of the board
 * is left. It then tries to cover the remaining cells by closing free points or starting extra
 * lines. An attempt that cannot cover every cell is dropped, and the loop retries with the
 * following seed, with no cap on attempts. It yields once per step, so callers run it as a
 * coroutine and read the static level field when it ends; lastSeed then holds the seed that
 * produced that board.
 */
using System.Collections;
using System.Collections.Generic;


public class CreateLevel
{
	public static int lastSeed;
	public static Level level;
	
	public static IEnumerator Generate(int boardSizeWidth, int approximateNumberOfLines, double maximumDeviation, int seed)
	{
        Utils.LogWarning("    3-1");
		// level is cleared first, so it stays null until a finished board is stored at the end.
		if (level != null)
		{
			level = null;
		}

	    int boardSizeHeight = boardSizeWidth;

        while (true)
        {
            Utils.LogWarning("    3-2");
            Level newLevel = new Level(boardSizeWidth, boardSizeHeight);

            // Each attempt uses up one seed: a call with seed 10 tries 10, then 11, then 12, and
            // lastSeed names the one in use.
            lastSeed = seed++;
            BoardCreationHelper helper = new BoardCreationHelper(newLevel, lastSeed);

            bool canNotCompleteLevel = false;
	        int noOfPoints = boardSizeWidth*boardSizeHeight;
	        // Integer division, so approximateNumberOfLines must be nonzero; a 7x7 board asking
	        // for 6 lines gives 49 / 6 = 8.
	        int averageLineLength = noOfPoints/approximateNumberOfLines;
	        // Random placement stops once the counted remainder is at most 20%: for 49 cells the
	        // limit is 9.8, so phase one ends when 9 or fewer remain.
	        float noOfPointsStopPoint = noOfPoints*0.2f;
	        int currentLineId = 1;
	        int currentAmountOfLines = 0;
            int noOfOverallTries = 5;
	        while (noOfPoints > noOfPointsStopPoint)
	        {
                Utils.LogWarning("    3-3");
                currentAmountOfLines++;
	            
                // The counter drops before the check and resets to 5 after each accepted line, so
                // four rejected lines in a row end phase one on the fifth pass.
                noOfOverallTries--;
                if (noOfOverallTries == 0 || !helper.MoreThan2FieldsFree(newLevel.GetAllFreePoints()))
                {
                    break;
                }

                int estimatedLength = helper.RandomHelper.GetRandomLineLength(averageLineLength, maximumDeviation);
                Point lineStartingPoint = helper.GetFreePoint();
                
                int lineLengthLeft = estimatedLength;

                Line lines = helper.CreateRandomLine(currentLineId, lineStartingPoint, lineLengthLeft, new Direction(0));
                // Lines of one or two points are rejected; their points go back through
                // AddFreePoint and no line id is used up.
                if (lines.GetLength() > 2)
                {
                    newLevel.AddLines(lines);
                    noOfPoints -= lines.GetLength();
                    currentLineId++;
                    noOfOverallTries = 5;
                }
                else
                {
                    helper.AddFreePoint(lines);
                }
		        yield return 0;
	        }

	        

	        // noOfPoints is a running count, not a rescan: it drops by each added line's length
	        // and by one per closed point. Each pass tries the strategies below in order and
	        // starts over after the first one that succeeds.
	        while (noOfPoints > 0)
	        {
                Utils.LogWarning("    3-4: fill out free space");
                
                List<Point> onePointFreeOnlyList = helper.GetOnePointFreeOnly(newLevel.GetAllFreePoints());
		        var closedPoint = false;
		        foreach (var freePoint in onePointFreeOnlyList)
		        {
		            closedPoint = helper.ClosePoint(freePoint);
		            if (!closedPoint)
		            {
		                canNotCompleteLevel = true;
		            }
		            else
		            {
		                noOfPoints--;
		            }
		        }

		        // A single failed close in the list makes this attempt unfinishable.
		        if (canNotCompleteLevel)
		        {
		            yield return 0;
		            break;
		        }
                // closedPoint holds only the last result; with no failures it is true exactly when
                // the list was non-empty.
                if (closedPoint)
                {
                    yield return 0;
                    continue;
                }

		        closedPoint = false;
		        foreach (var point in helper.GetAllFreeEndPoints(newLevel.GetAllFreePoints()))
		        {
                    closedPoint = helper.ClosePoint(point);
                    if (closedPoint)
                    {
                        noOfPoints--;
                        break;
                    }
		        }

                if (closedPoint)
                {
                    yield return 0;
                    continue;
                }

                foreach (var point in newLevel.GetAllFreePoints())
                {
                    closedPoint = helper.ClosePoint(point);
                    if (closedPoint)
                    {
                        noOfPoints--;
                        break;
                    }
                }

                if (closedPoint)
                {
                    yield return 0;
                    continue;
                }

                // Last resort: from a free end point with more than two connected free fields,
                // grow a new line of up to 100 points, kept only if it has at least three points.
                foreach (var point in helper.GetAllFreeEndPoints(newLevel.GetAllFreePoints()))
		        {
		            if (helper.GetFreeFieldsConnected(point, newLevel.GetAllFreePoints()) > 2)
		            {
		                Line lines = helper.CreateRandomLine(currentLineId, point, 100, new Direction(0));

                        if (lines.GetLength() > 2)
		                {
		                    
        	                newLevel.AddLines(lines);
        	                noOfPoints -= lines.GetLength();
        	                currentLineId++;
			                closedPoint = true;
			                break;
        	            }
		            }
		        }

                if (closedPoint)
                {
                    yield return 0;
                    continue;
                }
		        // No strategy made progress, so this board cannot be completed.
		        canNotCompleteLevel = true;
		        break;
	        }
            // A failed attempt discards newLevel and loops back with the next seed.
            if (canNotCompleteLevel)
            {
                Utils.LogError("    3-5: cannot complete level...");
                yield return 0;
                continue;
            }
            else
            {
                Utils.LogWarning("    3-6");
                level = newLevel;

                break;
            }
        }

        Utils.LogWarning("    3-7");
	}
}
