// Tweets about the hotel, served by the site itself in the form the Twitter search block's script loads:
// a call of the block's render function with the search results.
renderTweets0({ "results": [
    { "text": "Morning swim at the Overlook, the lake like glass." },
    { "text": "Guided hike up the ridge today, worth every step." }
] });
